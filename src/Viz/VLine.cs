/*
 * Draws a vertical line spanning the visible chart window at position X, which the user places by
 * clicking or dragging. X is passed through HideWeekend.CompressUp before it is compared with the
 * window, measured or drawn. A click maps the screen position back through HideWeekend.Expand.
 * Left and Right both report the compressed X, and Min and Max stay NaN because both filter steps
 * do nothing.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;

namespace ChartSellaVik.Viz
{
    /// <summary>
    /// Chart figure which draws a draggable vertical line.
    /// </summary>
    public class VLine : ChartFigure
    {
        public override double Left
        {
            get { return HideWeekend.CompressUp(X); }
        }
        public override double Right
        {
            get { return HideWeekend.CompressUp(X); }
        }

        /// <summary>
        /// Stored before compression and stays NaN until the first click sets it.
        /// </summary>
        public double X = Double.NaN;


        /// <summary>
        /// Returns a new VLine with default settings.
        /// </summary>
        public VLine()
            : base()
        {
            Max = Double.NaN;
            Min = Double.NaN;
        }

        public override int Find(double x)
        {
            return -1;
        }

        public override double MouseDistance(Point p)
        {
            // Measures the horizontal gap in screen pixels, so any point directly above or below
            // the line gives zero.
            double screenx = ParentChart.View.XToScreen(HideWeekend.CompressUp(X));

            double mousex = ParentChart.View.XToScreen(p.X);

            return Math.Abs(mousex - screenx);
        }

        public override void FilterPoints()
        {
            // do nothing
        }

        public override void AbsoluteFilterPoints()
        {
            // do nothing
        }

        protected override void OnRender(DrawingContext dc)
        {
            SetValue(RenderOptions.EdgeModeProperty, EdgeMode.Aliased);

            double x = HideWeekend.CompressUp(X);

            // Returns early when the compressed position lies outside the visible horizontal
            // range.
            if (!(ParentChart.Window.Left <= x && ParentChart.Window.Right >= x))
                return;

            if (!DoStroke && !DoHighlight)
                return;

            LineGeometry line = new LineGeometry(ToScreen(new Point(x, ParentChart.Window.Bottom)), ToScreen(new Point(x, ParentChart.Window.Top)));
            line.Freeze();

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
            // The screen x becomes a chart x, then is expanded so that X is stored in the form
            // CompressUp takes.
            X = HideWeekend.Expand(ParentChart.View.XFromScreen(Mouse.GetPosition(ParentChart).X));
        }

        public override void MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // if clicking and dragging
            Click();
            // Redraw after each move so the line follows the cursor while dragging.
            InvalidateVisual();
        }
    }
}
