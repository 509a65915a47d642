/*
 * Chart element that draws independent straight segments, each from point i of StartDataSource to
 * point i of DataSource. FilterPoints keeps only segments with at least one end inside the chart's
 * visible window, and the Max and Min fields cover both ends of each kept segment. The filtered
 * lists are reused by hit testing and rendering. They are rebuilt when the window moves or when
 * SourceChanged reports new data. Both sources must be assigned and be the same length before any
 * of these run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using ChartSellaVik.Data;
using ChartSellaVik.Data.Indicator;
namespace ChartSellaVik.Viz
{
    class LineSegments : ChartElement
    {
        public ILineSource DataSource { get; set; }
        public ILineSource StartDataSource { get; set; }
        private bool IsFilteredData
        {
            get
            {
                return (FilteredPoints != null && FilteredPoints.Count > 0);
            }
        }
        
        public override double Left
        {
            get
            {
                // The left edge is the first start point's X, or NaN when there are no start
                // points.
                if (StartDataSource.Count() > 0)
                {
                    return StartDataSource.X(0);
                }
                return double.NaN;
            }
        }
        public override double Right
        {
            get
            {
                if (StartDataSource.Count() > 0)
                {
                    return DataSource.X(DataSource.Count() - 1);
                }
                return double.NaN;
            }
        }
        public LineSegments()
        {
            MouseInfoTextFormat = "{0:0.##}";
        }
        /// <summary>
        /// Refilters if the window moved, then searches the filtered end points by X. The returned
        /// index is into FilteredPoints, not the source.
        /// </summary>
        public override int Find(double x)
        {
            FilterPoints();
            return Find(FilteredPoints, delegate(Point p) { return p.X; }, x);
        }

        /// <summary>
        /// Distance in screen pixels from the mouse to the segment found by X and its two
        /// neighbours, whichever is nearest. It returns infinity when no segment is found.
        /// Neighbours are included because segments can overlap in X.
        /// </summary>
        public override double MouseDistance(Point p)
        {
            Point pscreen = ParentChart.PointToScreen(p);
            
            int i = Find(p.X);
            if (i == -1)
            {
                return double.PositiveInfinity;
            }
            Point a = ParentChart.PointToScreen(StartFilteredPoints[i]);
            Point b = ParentChart.PointToScreen(FilteredPoints[i]);
            double d = DistanceFromLine(pscreen, a, b);
            int prevIndex = i - 1;
            int nextIndex = i + 1;
            if (prevIndex != -1)
            {
                Point prevStart = ParentChart.PointToScreen(StartFilteredPoints[prevIndex]);
                Point prevEnd = ParentChart.PointToScreen(FilteredPoints[prevIndex]);
                d = Math.Min(DistanceFromLine(pscreen, prevStart, prevEnd), d);
            }


            if (nextIndex < FilteredPoints.Count)
            {
                Point nextStart = ParentChart.PointToScreen(StartFilteredPoints[nextIndex]);
                Point nextEnd = ParentChart.PointToScreen(FilteredPoints[nextIndex]);
                d = Math.Min(DistanceFromLine(pscreen, nextStart, nextEnd), d);
            }
                    
            return d;
        }
        /// <summary>
        /// Visible end points. They are index-aligned with StartFilteredPoints.
        /// </summary>
        public List<Point> FilteredPoints;
        public List<Point> StartFilteredPoints;
        
        /// <summary>
        /// Window edges used for the last filtering, so FilterPoints can skip work while the view
        /// has not moved.
        /// </summary>
        private double left;
        private double right;
        public override void FilterPoints()
        {
           // Skips filtering when the window is unchanged. New data must therefore go through
           // AbsoluteFilterPoints, which SourceChanged calls.
           if (left == ParentChart.Window.Left && right == ParentChart.Window.Right) return;
           AbsoluteFilterPoints();
            
              
            
        }

        /// <summary>
        /// Rebuilds the visible segments and the Y range without checking the cache. For example,
        /// with a window from 10 to 20, a segment from X 5 to X 12 is kept because its end point is
        /// inside.
        /// </summary>
        public override void AbsoluteFilterPoints()
        {
            left = ParentChart.Window.Left;
            right = ParentChart.Window.Right;
                // Starting from the extreme opposite values means the first kept point sets both
                // bounds. If nothing is kept, Max and Min stay at those extremes.
                Max = double.MinValue;
                Min = double.MaxValue;
                FilteredPoints = new List<Point>();
                StartFilteredPoints = new List<Point>();
                for (int i = 0; i < DataSource.Count(); i++)
                {
                    if ((DataSource.X(i) >= left && DataSource.X(i) <= right) || (StartDataSource.X(i) >= left && StartDataSource.X(i) <= right))
                    {
                        FilteredPoints.Add(new Point(DataSource.X(i), DataSource.Y(i)));
                        StartFilteredPoints.Add(new Point(StartDataSource.X(i), StartDataSource.Y(i)));
                        Max = Math.Max(Max, DataSource.Y(i));
                        Max = Math.Max(Max, StartDataSource.Y(i));
                        Min = Math.Min(Min, DataSource.Y(i));
                        Min = Math.Min(Min, StartDataSource.Y(i));
                    }
                }
            
            
        }
        protected override void OnRender(DrawingContext dc)
        {
            FilterPoints();
            if (IsFilteredData)
            {
                if (DoStroke || DoHighlight)
                {
                    // Frozen brushes and pens cannot change afterwards and are cheaper to draw.
                    // This is why the menu replaces Stroke instead of editing it.
                    Stroke.Freeze();
                    Pen pen = new Pen(Stroke, Thickness)
                    {
                        EndLineCap = PenLineCap.Round, StartLineCap = PenLineCap.Round
                    };
                    pen.Freeze();
                    HighlightColor.Freeze();
                    // The highlight pen is four times the line thickness and is drawn after the
                    // normal stroke, so it covers the segment.
                    Pen highlightPen = new Pen(HighlightColor, Thickness * 4)
                    {
                        EndLineCap = PenLineCap.Round, StartLineCap = PenLineCap.Round
                    };
                    highlightPen.Freeze();

                    for (int i = 0; i < FilteredPoints.Count; i++)
                    {
                        {
                            

                            // Points are kept in data coordinates, and the chart view's transform
                            // maps each segment onto the screen when it is drawn.
                            LineGeometry lg = new LineGeometry(StartFilteredPoints[i], FilteredPoints[i], ParentChart.View.Transform);
                            lg.Freeze();
                            if (DoStroke)
                            {
                                dc.DrawGeometry(null, pen, lg);
                            }
                            if (DoHighlight)
                            {
                                dc.DrawGeometry(null, highlightPen, lg);
                            }
                        }
                    }
                }
            }
        }



        public override void SourceChanged()
        {
            SourceChanged(true);
        }
        /// <summary>
        /// Always refilters, because the data may change while the window stays the same. Passing
        /// false skips the redraw for callers that redraw later.
        /// </summary>
        public void SourceChanged(bool Refresh)
        {
            AbsoluteFilterPoints();
            if(Refresh)this.InvalidateVisual();
        }
    }
}
