/*
 * Draws a two-point line plus dashed horizontal Fibonacci levels, each labelled as a percentage.
 */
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
				// Orders the points so that s is the leftmost; levels are measured from e's price
				// back toward s.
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


				LineGeometry line = new LineGeometry(ToScreen(s), ToScreen(e));
				line.Freeze();
				Stroke.Freeze();
				Pen pen = new Pen(Stroke, Thickness) { EndLineCap = PenLineCap.Round, StartLineCap = PenLineCap.Round };
				pen.Freeze();

				Pen dashPen = new Pen(Stroke, Thickness) { EndLineCap = PenLineCap.Round, StartLineCap = PenLineCap.Round, DashStyle = DashStyles.Dash };
				pen.Freeze();

				Pen penH;
				// The wide highlight is drawn first so that the normal line lies on top of it.
				if (DoHighlight)
				{
					penH = new Pen(HighlightColor, 4 * Thickness) { EndLineCap = PenLineCap.Round, StartLineCap = PenLineCap.Round };
					penH.Freeze();
					dc.DrawGeometry(null, penH, line);
				}

				dc.DrawGeometry(null, pen, line);
				{
					double[] levels = { 0.50, 0.382, 0.618, 0.764, 0.236, 0.000, 1.000, 1.500, 2.000 };
					foreach (var level in levels)
					{
						// Level 0 lies at e's price and level 1 at s's; with s.Y 100 and e.Y 120,
						// level 0.618 gives 120 − 20 × 0.618 = 107.64, and levels above 1 extend
						// past s.
						double y = e.Y + (s.Y - e.Y) * level;

						// Each level runs from the right-hand point to the right edge of the
						// visible window.
						line = new LineGeometry(ToScreen(new Point(e.X, y)), ToScreen(new Point(ParentChart.Window.Right, y)));
						line.Freeze();
						dc.DrawGeometry(null, dashPen, line);

						var text = new FormattedText(
							String.Format("{0:0.00%}", level),
							Thread.CurrentThread.CurrentCulture,
							FlowDirection.LeftToRight,
							new Typeface("Serif"),
							12,
							Stroke);

						var textOrigin = ParentChart.View.PointToScreen(new Point(e.X, y));
						// The label sits 10 px right of and 2 px below the level's left end.
						textOrigin.X += 10;
						textOrigin.Y += 2;

						dc.DrawText(text, textOrigin);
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
