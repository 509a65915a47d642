/*
 * Draws a filled triangle that fits the box between the figure's two points, built on the
 * TrendLine figure's Start and End, stroke and highlight. The apex sits midway along the
 * horizontal line through Start, and the base runs along the horizontal line through End. For
 * example, screen points (0,0) and (100,50) give an apex at (50,0) and a base from (100,50) to
 * (0,50). When highlighted, a wide shadow along the Start–End diagonal and dots at both ends are
 * drawn first, so they lie beneath the triangle.
 */
using System;

namespace ChartSellaVik.Viz.Figures
{
    using System.Windows;
    using System.Windows.Media;

    /// <summary>
    /// Chart figure which draws a triangle in the box between Start and End:
    /// its apex at the middle of Start's side, its base along End's side.
    /// </summary>
    [Serializable]
    public class Triangle: TrendLine
    {
        public Triangle()
        {
            // A triangle is filled by default, unlike the line it derives from.
            DoFill = true;
        }
        protected override void OnRender(DrawingContext dc)
        {
            FilterPoints();
            // Nothing is drawn unless there is a stroke, a highlight or a usable fill.
            if (DoStroke || DoHighlight || IsValidBrush(Fill))
            {
                Point p1 = ToScreen(Start);
                Point p2 = ToScreen(End);

                var penline = new Pen(Stroke, Thickness)
                {
                    EndLineCap = PenLineCap.Round,
                    StartLineCap = PenLineCap.Round,
                    LineJoin = PenLineJoin.Round
                };
                penline.Freeze();

                Stroke.Freeze();
                Fill.Freeze();

                if (DoHighlight)
                {
                    var geoline = new LineGeometry(p1, p2);
                    geoline.Freeze();

                    // The shadow is twice the line's width, so it shows around the stroke.
                    var shadow = new Pen(HighlightColor, Thickness * 2) {EndLineCap = PenLineCap.Round, StartLineCap = PenLineCap.Round};
                    shadow.Freeze();

                    HighlightColor.Freeze();

                    dc.DrawGeometry(null, shadow, geoline);
                    dc.DrawEllipse(HighlightColor,shadow,p1,5,5);
                    dc.DrawEllipse(HighlightColor,shadow,p2,5,5);
                }

                var geo = new StreamGeometry();
                using (StreamGeometryContext ctx = geo.Open())
                {
                    ctx.BeginFigure(new Point(p1.X + (p2.X - p1.X) / 2, p1.Y), true, true);
                    ctx.LineTo(new Point(p2.X, p2.Y), true, true);
                    ctx.LineTo(new Point(p1.X, p2.Y), true, true);
                }
                geo.Freeze();

                dc.DrawGeometry(Fill, penline, geo);
            }
        }

    }
}
