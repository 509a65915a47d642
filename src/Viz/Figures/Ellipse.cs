/*
 * Draws an ellipse that fits the box whose opposite corners are the figure's Start and End points,
 * converted to screen coordinates. The points are ordered so p1 is the left one. When highlighted,
 * the corner-to-corner diagonal is drawn at double thickness with 5-pixel dots on both ends,
 * underneath the ellipse.
 */
using System;

namespace ChartSellaVik.Viz.Figures
{
    using System.Windows;
    using System.Windows.Media;
    using ChartSellaVik.Data;

    [Serializable]
    public class Ellipse: TrendLine
    {
        public Ellipse()
        {
            DoFill = true;
        }
        protected override void OnRender(DrawingContext dc)
        {
            FilterPoints();
            // Nothing is drawn when there is no stroke, no highlight and no valid fill.
            if (DoStroke || DoHighlight || IsValidBrush(Fill))
            {
                Point p1, p2;
                if (End.X < Start.X)
                {
                    p1 = ToScreen(End);
                    p2 = ToScreen(Start);
                }
                else
                {
                    p1 = ToScreen(Start);
                    p2 = ToScreen(End);
                }
                var geoline = new LineGeometry(p1, p2);
                // Freezing makes these Freezable objects unmodifiable before they go into the
                // drawing context.
                geoline.Freeze();

                var penline = new Pen(Stroke, Thickness)
                {
                    EndLineCap = PenLineCap.Round,
                    StartLineCap = PenLineCap.Round
                };
                penline.Freeze();


                Stroke.Freeze();
                Fill.Freeze();

                if (DoHighlight)
                {
                    var shadow = new Pen(HighlightColor, Thickness * 2) {EndLineCap = PenLineCap.Round, StartLineCap = PenLineCap.Round};
                    shadow.Freeze();

                    HighlightColor.Freeze();

                    dc.DrawGeometry(null, shadow, geoline);
                    dc.DrawEllipse(HighlightColor,shadow,p1,5,5);
                    dc.DrawEllipse(HighlightColor,shadow,p2,5,5);
                }

                // Centre is the midpoint and radii are half the box size; p1 (100,50) and p2
                // (200,150) give centre (150,100) with radii 50 and 50.
                dc.DrawEllipse(Fill,penline,new Point(p1.X+ (p2.X-p1.X)/2,  p1.Y + (p2.Y-p1.Y)/2), (p2.X - p1.X) / 2, (p2.Y - p1.Y) / 2);

            }
        }

    }
}
