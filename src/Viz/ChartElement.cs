using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;

namespace ChartSellaVik.Viz
{
    /// <summary>
    /// Anything a chart draws on its canvas: lines, candlesticks, areas, figures and indicators.
    /// </summary>
    public abstract class ChartElement : FrameworkElement
    {
        #region dependency properties

        public static readonly DependencyProperty StrokeProperty =
            DependencyProperty.Register("Stroke", typeof(Brush), typeof(ChartElement),
            new FrameworkPropertyMetadata(Brushes.DodgerBlue, FrameworkPropertyMetadataOptions.AffectsRender));

        public static readonly DependencyProperty TextProperty =
            DependencyProperty.Register("Text", typeof(string), typeof(ChartElement), new PropertyMetadata(""));

        public static readonly DependencyProperty ExtraTextProperty =
            DependencyProperty.Register("ExtraText", typeof(string), typeof(ChartElement), new PropertyMetadata(""));

        public static readonly DependencyProperty MouseInfoTextProperty =
            DependencyProperty.Register("MouseInfoText", typeof(string), typeof(ChartElement), new PropertyMetadata(""));

        #endregion

        #region properties

        public Brush Stroke
        {
            get { return (Brush)GetValue(StrokeProperty); }
            set { SetValue(StrokeProperty, value); }
        }

        /// <summary>
        /// The name the legend shows
        /// </summary>
        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        /// <summary>
        /// What the legend shows after the name (parameters, period)
        /// </summary>
        public string ExtraText
        {
            get { return (string)GetValue(ExtraTextProperty); }
            set { SetValue(ExtraTextProperty, value); }
        }

        /// <summary>
        /// The values under the mouse, shown in the legend
        /// </summary>
        public string MouseInfoText
        {
            get { return (string)GetValue(MouseInfoTextProperty); }
            set { SetValue(MouseInfoTextProperty, value); }
        }

        public string MouseInfoTextFormat { get; set; }

        public Brush HighlightColor { get; set; }

        public double Thickness { get; set; }

        /// <summary>
        /// Highest and lowest values shown in the chart's window, set by FilterPoints
        /// </summary>
        public double Max { get; set; }
        public double Min { get; set; }

        public Chart ParentChart { get; private set; }

        protected bool highlight;

        /// <summary>
        /// Whether the mouse is on this element
        /// </summary>
        public virtual bool Highlight
        {
            get { return highlight; }
            set
            {
                if (highlight != value)
                {
                    highlight = value;
                    InvalidateVisual();
                }
            }
        }

        public bool DoHighlight
        {
            get { return Highlight && IsValidBrush(HighlightColor); }
        }

        public bool DoStroke
        {
            get { return IsValidBrush(Stroke); }
        }

        public abstract double Left { get; }
        public abstract double Right { get; }

        #endregion

        #region Constructors

        protected ChartElement()
        {
            Thickness = 1;
            Max = double.NaN;
            Min = double.NaN;
            HighlightColor = new SolidColorBrush(Color.FromArgb(90, 255, 200, 0));
        }

        #endregion

        #region methods

        public virtual void SetParentChart(Chart chart)
        {
            ParentChart = chart;
        }

        /// <summary>
        /// Index of the filtered point nearest to x, -1 when there is none
        /// </summary>
        public abstract int Find(double x);

        /// <summary>
        /// Distance in pixels from the element to a point given in chart coordinates
        /// </summary>
        public abstract double MouseDistance(Point p);

        /// <summary>
        /// Filters the points to the chart's window, unless the window has not changed
        /// </summary>
        public abstract void FilterPoints();

        public abstract void AbsoluteFilterPoints();

        public abstract void SourceChanged();

        public virtual void Destroy()
        {
            BindingOperations.ClearAllBindings(this);
        }

        protected int Find<T>(List<T> points, Func<T, double> x, double value)
        {
            if (points == null || points.Count == 0)
                return -1;

            int low = 0, high = points.Count - 1;
            while (high - low > 1)
            {
                int mid = (low + high) / 2;
                if (x(points[mid]) < value)
                    low = mid;
                else
                    high = mid;
            }

            return Math.Abs(x(points[low]) - value) <= Math.Abs(x(points[high]) - value) ? low : high;
        }

        protected Point ToScreen(Point p)
        {
            return ParentChart.View.PointToScreen(p);
        }

        protected static double Distance(Point a, Point b)
        {
            return (a - b).Length;
        }

        /// <summary>
        /// Distance from p to the segment between a and b
        /// </summary>
        protected static double DistanceFromLine(Point p, Point a, Point b)
        {
            Vector ab = b - a;
            if (ab.LengthSquared == 0)
                return Distance(p, a);

            double t = Math.Max(0, Math.Min(1, Vector.Multiply(p - a, ab) / ab.LengthSquared));
            return Distance(p, a + t * ab);
        }

        protected static bool IsValidBrush(Brush brush)
        {
            return brush != null && brush != Brushes.Transparent;
        }

        #endregion
    }
}
