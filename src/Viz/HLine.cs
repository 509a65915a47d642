/*
 * Draws a horizontal line across the visible chart window at data height Y, which the user sets by
 * clicking or dragging. Left and Right report NaN, so the line has no horizontal extent. Min and
 * Max are both set to Y by the filter step that rendering runs first.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace ChartSellaVik.Viz
{
    public class HLine : ChartFigure
    {
        public override double Left
        {
            get { return Double.NaN; }
        }
        public override double Right
        {
            get { return Double.NaN; }
        }
        public double Y = Double.NaN;

        public HLine()
        {
        }

        public override int Find(double x)
        {
            return -1;
        }
        
        public override double MouseDistance(Point p)
        {
            // Both heights pass through the view transform, so the distance is in screen pixels
            // and only the vertical gap counts.
            double screeny = ParentChart.View.YToScreen(Y);

            double mousey = ParentChart.View.YToScreen(p.Y);

            return Math.Abs(mousey - screeny);
        }

        public override void FilterPoints()
        {
            AbsoluteFilterPoints();
        }

        public override void AbsoluteFilterPoints()
        {
            Max = Y;
            Min = Y;
        }

        protected override void OnRender(DrawingContext dc)
        {
            SetValue(RenderOptions.EdgeModeProperty, EdgeMode.Aliased);

            FilterPoints();

            // Returns early when Y is outside the window; this check treats Top as the lower bound
            // and Bottom as the upper.
            if (!(ParentChart.Window.Bottom >= Y && ParentChart.Window.Top <= Y))
                return;

            if (!DoStroke && !DoHighlight)
                return;

            LineGeometry line = new LineGeometry(ToScreen(new Point(ParentChart.Window.Left, Y)), ToScreen(new Point(ParentChart.Window.Right, Y)));
            line.Freeze();

            // The highlight pen is four times the stroke thickness and is drawn first, so the
            // normal stroke lies on top of it.
            if (DoHighlight)
                dc.DrawGeometry(null, new Pen(HighlightColor, Thickness * 4), line);

            dc.DrawGeometry(null, new Pen(Stroke, Thickness), line);
        }


        public override void SourceChanged()
        {
            InvalidateVisual();
        }


        public override void Click()
        {
            // Converts the mouse height back into chart units.
            Y = ParentChart.View.YFromScreen(Mouse.GetPosition(ParentChart).Y);
        }

        public override void MouseMove(object sender, MouseEventArgs e)
        {
            Y = ParentChart.View.YFromScreen(Mouse.GetPosition(ParentChart).Y);
            InvalidateVisual();
        }
    }
}
