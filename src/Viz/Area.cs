/*
 * Paints the region between two Line series, filtering both lines together so that Max and Min
 * cover both, while the left and right extent follows HighLine. Rendering turns each line into a
 * closed shape against a chart edge and draws one shape clipped by another. HighLine and LowLine
 * must be set before any member that reads them runs.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Media;

namespace ChartSellaVik.Viz
{
    /// <summary>
    /// Fills between two lines: UpFill where the high line is above the low line, DownFill where it is below.
    /// </summary>
    public class Area : ChartElement
    {
        public static DependencyProperty UpFillProperty
            = DependencyProperty.Register("UpFill", typeof(Brush), typeof(Area));

        public static DependencyProperty DownFillProperty
            = DependencyProperty.Register("DownFill", typeof(Brush), typeof(Area));

        public Brush UpFill
        {
            get { return (Brush)GetValue(UpFillProperty); }
            set { SetValue(UpFillProperty, value); }
        }

        public Brush DownFill
        {
            get { return (Brush)GetValue(DownFillProperty); }
            set { SetValue(DownFillProperty, value); }
        }

        public Line HighLine { get; set; }
        public Line LowLine { get; set; }

        public override double Left { get { return HighLine.Left; } }
        public override double Right { get { return HighLine.Right; } }

        public Area()
            : base()
        {
        }

        public override int Find(double x)
        {
            FilterPoints();
            return Find(HighLine.FilteredPoints, p => p.X, x);
        }

        public override double MouseDistance(Point p)
        {
            // Any element at a finite distance from the mouse is nearer than the area.
            return double.MaxValue;
        }

        public override void FilterPoints()
        {
            AbsoluteFilterPoints();
        }

        public override void AbsoluteFilterPoints()
        {
            HighLine.FilterPoints();
            LowLine.FilterPoints();

            Max = Math.Max(HighLine.Max, LowLine.Max);
            Min = Math.Min(HighLine.Min, LowLine.Min);
        }

        protected override void OnRender(DrawingContext dc)
        {
            FilterPoints();

            var hi = HighLine.FilteredPoints;
            var lo = LowLine.FilteredPoints;

            if (hi == null || lo == null || hi.Count == 0 || lo.Count == 0)
                return;

            double bottom = ParentChart.Window.Top;
            double top = ParentChart.Window.Bottom;

            // The clip covers the band between the high line and the bottom edge, and the drawn
            // shape covers the band between the low line and the top edge, so only their overlap
            // is painted. At an x where high is 10 and low is 5, that overlap is 5 to 10. Where
            // high is 4 and low is 6 it is empty, and the DownFill pass paints 4 to 6 instead.
            if (IsValidBrush(UpFill))
            {
                // below the high line and above the low line
                dc.PushClip(Polygon(hi, bottom));
                // A frozen brush is read-only, so later changes to this brush object throw, though
                // assigning another brush to UpFill still works.
                UpFill.Freeze();
                dc.DrawGeometry(UpFill, null, Polygon(lo, top));
                dc.Pop();
            }

            if (IsValidBrush(DownFill))
            {
                // above the high line and below the low line
                dc.PushClip(Polygon(hi, top));
                DownFill.Freeze();
                dc.DrawGeometry(DownFill, null, Polygon(lo, bottom));
                dc.Pop();
            }
        }

        /// <summary>
        /// The points closed by a horizontal at y, on screen
        /// </summary>
        private Geometry Polygon(List<Point> points, double y)
        {
            StreamGeometry sg = new StreamGeometry();
            using (StreamGeometryContext context = sg.Open())
            {
                // For example, points (0,5),(1,7),(2,6) with y of 0 trace
                // (0,0),(0,5),(1,7),(2,6),(2,0) and close back to the start. points must not be
                // empty, which OnRender checks.
                context.BeginFigure(ToScreen(new Point(points[0].X, y)), true, true);
                for (int i = 0; i < points.Count; i++)
                    context.LineTo(ToScreen(points[i]), true, true);
                context.LineTo(ToScreen(new Point(points[points.Count - 1].X, y)), true, true);
            }
            sg.Freeze();
            return sg;
        }

        public override void SourceChanged()
        {
            AbsoluteFilterPoints();
            InvalidateVisual();
        }
    }
}
