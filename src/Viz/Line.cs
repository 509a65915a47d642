/*
 * Draws one data series on a chart as a line, dots or bars. Values come from an ILineSource.
 * Before drawing, the visible stretch is reduced into FilteredPoints by keeping only the lowest
 * and highest point of each run of indices, which also sets Min and Max for the window.
 * FilterPoints rebuilds only when the chart window's left or right edge has moved, while
 * SourceChanged rebuilds unconditionally. Drawing and hit testing work from FilteredPoints in data
 * coordinates, converted to screen positions through the parent chart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Windows;

namespace ChartSellaVik.Viz
{
    public class Line : ChartElement
    {
        public enum Styles { Line, Dots, Bars }

        public Styles Style;

        public ILineSource DataSource { get;  set; }

        /// <summary>
        /// True only after a rebuild produced at least one point; every drawing method checks it
        /// first, so empty data draws nothing.
        /// </summary>
        bool IsFilteredData { get { return FilteredPoints != null && FilteredPoints.Count > 0; } }

        public Brush Fill
        {
            get { return (Brush)GetValue(FillProperty); }
            set { SetValue(FillProperty, value); }
        }

        public bool FillToZero { get; set; }

        /// <summary>
        /// Registered as a dependency property so Fill can be set through styles and bindings; null
        /// or Brushes.Transparent skips the filled area in DrawLine.
        /// </summary>
        public static DependencyProperty FillProperty =
            DependencyProperty.Register("Fill", typeof(Brush), typeof(Line));

        /// <summary>
        /// Running minimum and maximum of the current bucket; an X of NaN marks that nothing has
        /// been collected yet, and the starting Y values let the first point win both comparisons.
        /// </summary>
        Point minP = new Point(double.NaN, double.MaxValue);
        Point maxP = new Point(double.NaN, double.MinValue);

        public List<Point> FilteredPoints;

        /// <summary>
        /// Window edges used for the last rebuild, compared by FilterPoints to decide whether the
        /// cached points still fit the window.
        /// </summary>
        double left, right;

        public override double Left
        {
            // First and last X of the source, which is taken to be ordered by X as the binary
            // search in locate also needs; NaN when the source is empty.
            get { if (DataSource.Count() > 0) return DataSource.X(0); else return double.NaN; }
        }

        public override double Right
        {
            get { if (DataSource.Count() > 0) return DataSource.X(DataSource.Count() - 1); else return double.NaN; }
        }

        public Line()
        {
            this.FillToZero = false;
            this.MouseInfoTextFormat = "{0:0.##}";
        }


        public override int Find(double x)
        {
            this.FilterPoints();
            return Find<Point>(FilteredPoints, (p) => p.X, x);
        }

        public override double MouseDistance(Point p)
        {
            // Distance is measured in screen units, to the nearest filtered point and to the
            // segments joining it with its neighbours on either side, keeping the smallest;
            // positive infinity when Find reports -1, so this line ranks as farthest.
            int i = Find(p.X);
            if (i == -1)
            {
                return double.PositiveInfinity;
            }

            int i0 = i - 1;
            int i1 = i + 1;

            var testP = ParentChart.PointToScreen(p);
            var P = ParentChart.PointToScreen(FilteredPoints[i]);
            double res = Distance(testP, P);

            if (i0 != -1)
            {
                res = Math.Min(DistanceFromLine(testP,
                                                ParentChart.PointToScreen(FilteredPoints[i0]),
                                                P
                                                ), res);
            }

            if (i1 < FilteredPoints.Count)
            {
                res = Math.Min(DistanceFromLine(testP,
                                                P,
                                                ParentChart.PointToScreen(FilteredPoints[i1])
                                                ), res);
            }

            return res;
        }

        public override void FilterPoints()
        {
            // Both edges must match the cached ones to skip the rebuild; changed data goes through
            // SourceChanged, which bypasses this check.
            if (left == this.ParentChart.Window.Left)
            {
                if (right == this.ParentChart.Window.Right)
                {
                    return;
                }
            }

            this.AbsoluteFilterPoints();
        }

        public override void AbsoluteFilterPoints()
        {
            this.FilteredPoints = new List<Point>();
            this.Max = double.MinValue;
            this.Min = double.MaxValue;
            // Returning here leaves Max at double.MinValue and Min at double.MaxValue and keeps
            // left and right unchanged, so the next FilterPoints tries again.
            if (DataSource == null || DataSource.Count() == 0)
            {
                return;
            }

            left = this.ParentChart.Window.Left;
            right = this.ParentChart.Window.Right;

            int i1 = locate(left);
            int i2 = locate(right);

            if (i1 == -1 || i2 == -1)
            {
                return;
            }

            // Estimates how many indices fit in one window width, as locate's nearest index to the
            // first X plus that width.
            var firstWindowRight = DataSource.X(0)+(right-left);
            var pointsPerWindow = locate(firstWindowRight);


            double width = ParentChart.OrigWindow.Right - ParentChart.OrigWindow.Left;

            // grid is the bucket size in indices and is at least 1; e.g. 600 points per window
            // with an original window width of 600 gives round(600/6)=100 and grid
            // ceil(600/100)=6.
            double grid = 1;
            if (Math.Ceiling(pointsPerWindow / Math.Max(Math.Round(width / 6), 1)) > grid)
                grid = Math.Ceiling(pointsPerWindow / Math.Max(Math.Round(width / 6), 1));

            // One extra point on each side is included so the line runs on past both window edges
            // instead of stopping at the last point inside.
            int start = Math.Max(i1 - 1, 0);
            int end = Math.Min(i2 + 1, DataSource.Count() - 1);

            for (int i = start; i <= end; ++i)
            {
                // Flushing on the absolute index, not one counted from start, keeps bucket edges
                // on the same data points as the window scrolls; with grid 1 each point is flushed
                // on its own.
                if (i % grid == 0)
                {
                    AddMinMax();
                }

                if (double.IsNaN(DataSource.X(i)) == false)
                {
                    // Ties go to the later point, since >= and <= replace on equal values.
                    if (DataSource.Y(i) >= maxP.Y)
                    {
                        maxP = new Point(DataSource.X(i), DataSource.Y(i));
                    }

                    if (DataSource.Y(i) <= minP.Y)
                    {
                        minP = new Point(DataSource.X(i), DataSource.Y(i));
                    }

                    // Only points strictly inside the window feed Min and Max, so the extra edge
                    // points do not stretch the vertical range.
                    if (DataSource.X(i) > left && DataSource.X(i) < right)
                    {
                        this.Max = Math.Max(DataSource.Y(i), this.Max);
                        this.Min = Math.Min(DataSource.Y(i), this.Min);
                    }
                }

            }

            // Flushes the last, possibly partial, bucket.
            AddMinMax();
        }

        /// <summary>
        /// Appends the bucket's extremes in X order so the polyline keeps moving rightward, or a
        /// single point when both share a Y as in a one-point bucket, then resets the running pair;
        /// an empty bucket adds nothing.
        /// </summary>
        private void AddMinMax()
        {
            if (!double.IsNaN(minP.X) && !double.IsNaN(maxP.X))
            {
                if (minP.Y != maxP.Y)
                {
                    if (minP.X < maxP.X)
                    {
                        this.FilteredPoints.Add(minP);
                        this.FilteredPoints.Add(maxP);
                    }
                    else
                    {
                        this.FilteredPoints.Add(maxP);
                        this.FilteredPoints.Add(minP);
                    }
                }
                else
                {
                    this.FilteredPoints.Add(minP);
                }
                minP = new Point(double.NaN, double.MaxValue);
                maxP = new Point(double.NaN, double.MinValue);
            }
        }

        /// <summary> Locate a time index in the ds list (binary)</summary>
        private int locate(double x)
        {
            // Returns the index whose X is nearest to x, clamped to 0 or the last index outside
            // the data range, and -1 for empty data or a NaN x. E.g. X = 0,1,2,3,4 and x = 2.6:
            // mid 2 moves low to 2, mid 3 moves high to 3, and the two-element case picks index 3
            // since 0.4 is closer than 0.6.
            int mid = (DataSource.Count() - 1) / 2;
            int low = 0;
            int high = DataSource.Count() - 1;

            if ((DataSource.Count() == 0) || (double.IsNaN(x)))
            {
                return -1;
            }
            else if (x <= DataSource.X(low))
            {
                return 0;
            }
            else if (x >= DataSource.X(high))
            {
                return DataSource.Count()-1;
            }

            while (true)
            {
                if (mid >= DataSource.Count())
                {
                    mid = DataSource.Count() - 1;
                    break;
                }

                double midValue = DataSource.X(mid);
                // NaN X values are stepped over forward; if that runs past the end, the check
                // above stops at the last index.
                if (double.IsNaN(midValue))
                {
                    mid++;
                }
                else
                {
                    if (x > midValue)
                    {
                        // Math.Max and Math.Min force low and high to move by at least one, so the
                        // range shrinks on every pass.
                        low = Math.Max(low + 1, mid);
                    }
                    else if (x < midValue)
                    {
                        high = Math.Min(high - 1, mid);
                    }
                    else if (x == midValue)
                    {
                        break;
                    }

                    mid = (low + high) / 2;

                    if (high - low == 0)
                    {
                        mid = low;
                        break;
                    }
                    else if (high - low == 1)
                    {
                        if (Math.Abs(DataSource.X(low) - x) < Math.Abs(DataSource.X(high) - x))
                        {
                            mid = low;
                        }
                        else
                        {
                            mid = high;
                        }
                        break;
                    }
                }
            }

            return mid;
        }

        protected override void OnRender(DrawingContext dc)
        {
            // Refreshes the filtered points first, so drawing uses points for the current window.
            this.FilterPoints();
            switch (Style)
            {
                case Styles.Line:
                    DrawLine(dc); break;
                case Styles.Dots:
                    DrawDots(dc); break;
                case Styles.Bars:
                    DrawBar(dc); break;
            }
        }

        private void DrawDots(DrawingContext dc)
        {
            // Each dot is a circle of radius Thickness around the point's screen position, filled
            // with Stroke; with neither DoHighlight nor DoStroke set nothing is drawn.
            double diam = this.Thickness;
            // Frozen brushes and pens are read-only in WPF, which lets them be shared by the many
            // geometries drawn in one pass.
            Stroke.Freeze();

            Pen highlightPen = new Pen(HighlightColor, Thickness);
            highlightPen.Freeze();

            if (IsFilteredData)
            {
                foreach (Point point in FilteredPoints)
                {
                    Point screenP = ParentChart.View.PointToScreen(point);

                    var geometry = new EllipseGeometry(screenP, diam, diam);
                    geometry.Freeze();

                    if (DoHighlight)
                        dc.DrawGeometry(Stroke, highlightPen, geometry);
                    else if (DoStroke == true)
                        dc.DrawGeometry(Stroke, null, geometry);
                }
            }
        }

        private void DrawLineByTransform(DrawingContext dc)
        {
            if (IsFilteredData)
            {

                StreamGeometry geometry;
                StreamGeometryContext context;

                double bottom = FillToZero ? 0 : this.ParentChart.Window.Top;

                if (Fill != null && Fill != Brushes.Transparent)
                {
                    geometry = new StreamGeometry();
                    geometry.Transform = ParentChart.View.Transform;

                    using (context = geometry.Open())
                    {
                        context.BeginFigure(new Point(FilteredPoints.First().X, bottom), true, false);
                        context.PolyLineTo(FilteredPoints, true, true);
                        context.LineTo(new Point(FilteredPoints.Last().X, bottom), true, true);
                    }

                    geometry.Freeze();
                    Fill.Freeze();
                    dc.DrawGeometry(Fill, null, geometry);
                }

                if (DoStroke || DoHighlight)
                {
                    geometry = new StreamGeometry();
                    geometry.Transform = ParentChart.View.Transform;
                    using (context = geometry.Open())
                    {
                        context.BeginFigure(FilteredPoints.First(), true, false);
                        context.PolyLineTo(FilteredPoints, true, true);
                    }
                    geometry.Freeze();

                    if (DoHighlight)
                    {
                        HighlightColor.Freeze();
                        var highlightPen = new Pen(HighlightColor, Thickness * 4 );
                        highlightPen.EndLineCap = highlightPen.StartLineCap = PenLineCap.Round;
                        highlightPen.Freeze();
                        dc.DrawGeometry(null, highlightPen, geometry);
                    }

                    if (DoStroke)
                    {
                        Stroke.Freeze();

                        var linePen = new Pen(Stroke, Thickness);
                        linePen.EndLineCap = linePen.StartLineCap = PenLineCap.Round;
                        linePen.Freeze();
                        dc.DrawGeometry(null, linePen, geometry);
                    }
                }
            }
        }

        private void DrawLine(DrawingContext dc)
        {

            if (IsFilteredData)
            {

                StreamGeometry geometry;
                StreamGeometryContext context;



                // The fill is a closed figure that starts at the first X down at 0 when FillToZero
                // is set, or at the window's Top value otherwise; it runs along every point and
                // returns to that level at the last X.
                double bottom = FillToZero ? 0 : this.ParentChart.Window.Top;

                if (Fill != null && Fill != Brushes.Transparent)
                {
                    geometry = new StreamGeometry();
                    using (context = geometry.Open())
                    {
                        context.BeginFigure(this.ToScreen(new Point(FilteredPoints.First().X, bottom)), true, true);

                        for (int i = 0; i < FilteredPoints.Count; i++)
                        {
                            context.LineTo(this.ToScreen(FilteredPoints[i]), true, true);
                        }
                        context.LineTo(this.ToScreen(new Point(FilteredPoints.Last().X, bottom)), true, true);
                    }

                    geometry.Freeze();
                    Fill.Freeze();
                    dc.DrawGeometry(Fill, null, geometry);
                }

                if (DoStroke || DoHighlight)
                {
                    geometry = new StreamGeometry();
                    using (context = geometry.Open())
                    {
                        // The outline is an open figure, with each point converted by ToScreen.
                        context.BeginFigure(this.ToScreen(FilteredPoints.First()), true, false);
                        for (int i = 0; i < FilteredPoints.Count; i++)
                        {
                            context.LineTo(this.ToScreen(FilteredPoints[i]), true, true);
                        }
                    }
                    geometry.Freeze();

                    // The highlight pen is four times as thick and drawn before the normal stroke,
                    // so the stroke sits on top of it as a halo.
                    if (DoHighlight)
                    {
                        HighlightColor.Freeze();
                        var highlightPen = new Pen(HighlightColor, Thickness * 4);
                        highlightPen.EndLineCap = highlightPen.StartLineCap = PenLineCap.Round;
                        highlightPen.Freeze();
                        dc.DrawGeometry(null, highlightPen, geometry);
                    }

                    if (DoStroke)
                    {
                        Stroke.Freeze();

                        var linePen = new Pen(Stroke, Thickness);
                        linePen.EndLineCap = linePen.StartLineCap = PenLineCap.Round;
                        linePen.Freeze();
                        dc.DrawGeometry(null, linePen, geometry);
                    }
                }
            }
        }

        void DrawBar(DrawingContext dc)
        {
            if (IsFilteredData && Stroke != null && Stroke != Brushes.Transparent)
            {
                Stroke.Freeze();
                HighlightColor.Freeze();
                for (int i = 0; i < FilteredPoints.Count; i++)
                {
                    // Bar width is half the smallest gap to a neighbour, e.g. X at 10, 12 and 15
                    // give the middle bar a width of 1, spanning 11.5 to 12.5; a lone point uses a
                    // twentieth of the window width instead.
                    double width = double.MaxValue;
                    if (i > 0)
                    {
                        width = Math.Min(width,
                                    Math.Abs(FilteredPoints[i].X -
                                             FilteredPoints[i - 1].X));
                    }
                    if (i < FilteredPoints.Count - 1)
                    {
                        width = Math.Min(width,
                                    Math.Abs(FilteredPoints[i].X -
                                             FilteredPoints[i + 1].X));
                    }


                    width *= 0.5;
                    if (FilteredPoints.Count == 1)
                        width = ParentChart.Window.Width / 20;
                    double screenWidth = ParentChart.View.PointToScreen(new Point(width, 0)).X -
                        ParentChart.View.PointToScreen(new Point(0, 0)).X;

                    // Bars whose width converts to more than 3 screen units are filled rectangles
                    // from 0 up to Y, or from Y up to 0 when Y is negative; narrower ones become a
                    // vertical line from 0 to Y.
                    if (screenWidth > 3)
                    {
                        Rect rect;

                        if (FilteredPoints[i].Y >= 0)
                            rect = new Rect(FilteredPoints[i].X - width / 2, 0, width, FilteredPoints[i].Y);
                        else
                            rect = new Rect(FilteredPoints[i].X - width / 2, FilteredPoints[i].Y, width, -FilteredPoints[i].Y);

                        var geometry = new RectangleGeometry(rect, 0, 0, ParentChart.View.Transform);
                        geometry.Freeze();


                        if (DoHighlight)
                            dc.DrawGeometry(Stroke, new Pen(HighlightColor, Thickness), geometry);
                        else
                            dc.DrawGeometry(Stroke, null, geometry);
                    }
                    else
                    {
                        Point p0 = new Point(FilteredPoints[i].X, 0);
                        Point p1 = new Point(FilteredPoints[i].X, FilteredPoints[i].Y);
                        var geometry = new LineGeometry(p0, p1, ParentChart.View.Transform);
                        geometry.Freeze();


                        if (DoHighlight)
                            dc.DrawGeometry(null, new Pen(HighlightColor, Thickness), geometry);
                        else

                            dc.DrawGeometry(null, new Pen(Stroke, Thickness), geometry);
                    }


                }
            }
        }

        public override void SourceChanged()
        {
            SourceChanged(true);
        }

        /// <summary>
        /// Rebuilds the filtered points regardless of the cached window edges; Refresh false skips
        /// the redraw request.
        /// </summary>
        public void SourceChanged(bool Refresh)
        {
            this.AbsoluteFilterPoints();

            if (Refresh == true)
                this.InvalidateVisual();
        }
    }
}
