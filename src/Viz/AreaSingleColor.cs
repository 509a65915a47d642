/*
 * Draws a filled band between two existing chart lines, HighLine above and LowLine below, with a
 * single brush. It has no points of its own: its horizontal extent, point lookup and vertical
 * range all come from the two lines' filtered points. Both lines must therefore be set before the
 * band is filtered or rendered.
 */
using System.Windows;
using System.Windows.Media;

namespace ChartSellaVik.Viz
{
    public class AreaSingleColor : ChartElement
    {
        public static DependencyProperty FillProperty
            = DependencyProperty.Register("Fill", typeof(Brush), typeof(AreaSingleColor));

        public Brush Fill
        {
            get { return (Brush)GetValue(FillProperty); }
            set { SetValue(FillProperty, value); }
        }

        public Line HighLine { get; set; }
        public Line LowLine { get; set; }

        public override double Left{ get { return HighLine.Left; } }
        public override double Right { get { return HighLine.Right; } }

        public AreaSingleColor()
            : base()
        {
        }

        public override int Find(double x)
        {
            FilterPoints();
            return Find(HighLine.FilteredPoints, p => p.X, x);
        }

        double left, right;

        public override double MouseDistance(Point p)
        {
            // Returns the largest possible distance, so the band is never picked as the element
            // nearest the mouse.
            return double.MaxValue;
        }

        public override void FilterPoints()
        {
            if (left == ParentChart.Window.Left && right == ParentChart.Window.Right)
                return;
            AbsoluteFilterPoints();
        }

        public override void AbsoluteFilterPoints()
        {
            HighLine.FilterPoints();
            LowLine.FilterPoints();

            // The vertical range runs from the high line's maximum down to the low line's minimum,
            // so the whole band fits in the pane.
            Max = HighLine.Max;
            Min = LowLine.Min;
        }

        protected override void OnRender(DrawingContext dc)
        {
            FilterPoints();

            var hi = HighLine.FilteredPoints;
            var lo = LowLine.FilteredPoints;

            if (hi.Count>0 && IsValidBrush(Fill))
            {
                StreamGeometry sg = new StreamGeometry();
                using(StreamGeometryContext context = sg.Open())
                {
                    // The outline runs left to right along the high points, then right to left
                    // along the low points. The closed figure joins the last low point back to
                    // hi[0]. If lo is empty, only the polygon of the high points is filled.
                    context.BeginFigure(ToScreen(hi[0]), true/**is filled*/, true /**is closed*/);
                    for(int i = 0; i < hi.Count; i++)
                        context.LineTo(ToScreen(hi[i]), true, true);
                    for (int i = lo.Count-1; i>=0; i--)
                        context.LineTo(ToScreen(lo[i]), true, true);
                }
                sg.Freeze();

                Fill.Freeze();

                dc.DrawGeometry(Fill, null, sg);
            }
        }

        public override void SourceChanged()
        {
            AbsoluteFilterPoints();
            InvalidateVisual();
        }
    }
}
