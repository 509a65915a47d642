/*
 * Draws an axis-aligned rectangle between a trend line's two anchor points, reusing TrendLine's
 * points, stroke, fill and highlight and filling by default. OnRender converts both points to
 * screen space and draws highlight marks along the diagonal when needed. It then draws the
 * stroked, filled rectangle on top.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Ink;
using System.Windows.Media;
using System.Windows.Controls;

namespace ChartSellaVik.Viz.Figures
{
	public class Rectangle : TrendLine
	{
		public Rectangle() : base()
		{
			DoFill = true;
		}
		
		protected override void OnRender(DrawingContext dc)
        {
			FilterPoints();
            if (DoStroke || DoHighlight || IsValidBrush(Fill))
            {
                Point leftPoint, rightPoint;
				
				// to ensure there is always a bottom left and top right were talking about
				if (End.X < Start.X)
				{
					leftPoint = ToScreen(End);
					rightPoint = ToScreen(Start);
				}
				else
				{
					leftPoint = ToScreen(Start);
					rightPoint = ToScreen(End);	
				}
				
				LineGeometry geo = new LineGeometry(leftPoint, rightPoint);
                geo.Freeze();
				
				Pen pen = new Pen(Stroke, Thickness) { EndLineCap = PenLineCap.Round, StartLineCap = PenLineCap.Round };
				// Freezing makes the pen and brushes unmodifiable, which lets WPF render them more
				// cheaply.
				pen.Freeze();
				Stroke.Freeze();
				Fill.Freeze();
				
                // The highlight is drawn first, as a double-width line on the diagonal with
                // 5-pixel circles at both corners, so the rectangle is painted over it.
                if (DoHighlight)
                {
                    Pen highlightPen = new Pen(HighlightColor, Thickness * 2) { EndLineCap = PenLineCap.Round, StartLineCap = PenLineCap.Round };
                    highlightPen.Freeze();

                    HighlightColor.Freeze();

                    dc.DrawGeometry(null, highlightPen, geo);

                    dc.DrawEllipse(HighlightColor, highlightPen, leftPoint, 5, 5);
                    dc.DrawEllipse(HighlightColor, highlightPen, rightPoint, 5, 5);
                }
				
				// actual rect
				double h = Math.Abs(rightPoint.Y - leftPoint.Y);
				double w = Math.Abs(rightPoint.X - leftPoint.X) ;
				
				Point topLeft = new Point(Math.Min(leftPoint.X,rightPoint.X), Math.Min(leftPoint.Y,rightPoint.Y));	
							
				dc.DrawRectangle(Fill, pen, new Rect(topLeft.X,topLeft.Y,w,h));								
            }
        }
	}
}
