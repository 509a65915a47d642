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
                Point point, ipoint;
				
				// to ensure there is always a bottom left and top right were talking about
				if (End.X < Start.X)
				{
					point = ToScreen(End);
					ipoint = ToScreen(Start);
				}
				else
				{
					point = ToScreen(Start);
					ipoint = ToScreen(End);	
				}
				
				LineGeometry geo = new LineGeometry(point, ipoint);
                geo.Freeze();
				
				Pen p = new Pen(Stroke, Thickness) { EndLineCap = PenLineCap.Round, StartLineCap = PenLineCap.Round };
				p.Freeze();
				Stroke.Freeze();
				Fill.Freeze();
				
                if (DoHighlight)
                {
                    Pen p2 = new Pen(HighlightColor, Thickness * 2) { EndLineCap = PenLineCap.Round, StartLineCap = PenLineCap.Round };
                    p2.Freeze();

                    HighlightColor.Freeze();

                    dc.DrawGeometry(null, p2, geo);

                    dc.DrawEllipse(HighlightColor, p2, point, 5, 5);
                    dc.DrawEllipse(HighlightColor, p2, ipoint, 5, 5);
                }
				
				// actual rect
				double h = Math.Abs(ipoint.Y - point.Y);
				double w = Math.Abs(ipoint.X - point.X) ;
				
				Point p1 = new Point(Math.Min(point.X,ipoint.X), Math.Min(point.Y,ipoint.Y));	
							
				dc.DrawRectangle(Fill, p, new Rect(p1.X,p1.Y,w,h));								
            }
        }
	}
}
