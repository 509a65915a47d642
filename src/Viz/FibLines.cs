using System;
using System.Windows;
using System.Windows.Media;
using System.Threading;

namespace ChartSellaVik.Viz
{
	public class FibLines : TrendLine
	{
		public FibLines()
			: base()
		{
		}

		protected override void OnRender(DrawingContext dc)
		{
			FilterPoints();
			if (DoStroke || DoHighlight)
			{
				///The tWo start points
				Point s, e;
				if (this.End.X < Start.X)
				{

					s = this.End;
					e = Start;
				}
				else
				{
					s = Start;
					e = End;
				}


				LineGeometry d = new LineGeometry(ToScreen(s), ToScreen(e));
				d.Freeze();
				Stroke.Freeze();
				Pen pen = new Pen(Stroke, Thickness) { EndLineCap = PenLineCap.Round, StartLineCap = PenLineCap.Round };
				pen.Freeze();

				Pen pen2 = new Pen(Stroke, Thickness) { EndLineCap = PenLineCap.Round, StartLineCap = PenLineCap.Round, DashStyle = DashStyles.Dash };
				pen.Freeze();

				Pen penH;
				if (DoHighlight)
				{
					penH = new Pen(HighlightColor, 4 * Thickness) { EndLineCap = PenLineCap.Round, StartLineCap = PenLineCap.Round };
					penH.Freeze();
					dc.DrawGeometry(null, penH, d);
				}

				dc.DrawGeometry(null, pen, d);
				{
					double[] levels = { 0.50, 0.382, 0.618, 0.764, 0.236, 0.000, 1.000, 1.500, 2.000 };
					foreach (var level in levels)
					{
						double y = e.Y + (s.Y - e.Y) * level;

						d = new LineGeometry(ToScreen(new Point(e.X, y)), ToScreen(new Point(ParentChart.Window.Right, y)));
						d.Freeze();
						dc.DrawGeometry(null, pen2, d);

						var text = new FormattedText(
							String.Format("{0:0.00%}", level),
							Thread.CurrentThread.CurrentCulture,
							FlowDirection.LeftToRight,
							new Typeface("Serif"),
							12,
							Stroke);

						var tt = ParentChart.View.PointToScreen(new Point(e.X, y));
						tt.X += 10;
						tt.Y += 2;

						dc.DrawText(text, tt);
					}

					if (DoHighlight)
					{
						dc.DrawEllipse(Stroke, pen, ParentChart.View.PointToScreen(s), 5, 5);
						dc.DrawEllipse(Stroke, pen, ParentChart.View.PointToScreen(e), 5, 5);
					}
				}
			}
		}
	}
}
