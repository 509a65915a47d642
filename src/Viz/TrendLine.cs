/*
 * A draggable two-point line on the chart. Endpoints are stored in expanded form in _Start and
 * _End and exposed in compressed form through Start and End, which drawing, hit testing and range
 * code use. Click drives a small state machine: the first click places both points and starts
 * moving the end. Later clicks pick the start, the end or the whole line, depending on where the
 * mouse is, and MouseMove then moves that part and redraws. AbsoluteFilterPoints gives the chart
 * the price range of those endpoints that lie inside the visible window.
 */
using System;
using System.Linq;
using System.Windows.Media;
using System.Windows;
using System.Windows.Input;

namespace ChartSellaVik.Viz
{
	public class TrendLine : ChartFigure
	{
		public enum States
		{
			First,
			StartPoint,
			EndPoint,
			Line
		}
		public States State;
		public Point _Start;
		public Point _End;
		/// <summary>
		/// Setting stores the Expand result and reading returns CompressUp of it, so callers always
		/// see compressed coordinates.
		/// </summary>
		public Point Start { get { return HideWeekend.CompressUp(_Start); } set { _Start = value; _Start = HideWeekend.Expand(_Start); } }
		public Point End { get { return HideWeekend.CompressUp(_End); } set { _End = value; _End = HideWeekend.Expand(_End); } }

		/// <summary>
		/// Horizontal extent, whichever point is to the left.
		/// </summary>
		public override double Left { get { return Math.Min(Start.X, End.X); } }
		public override double Right { get { return Math.Max(Start.X, End.X); } }
		private Point mousep;
		/// <summary>
		/// The constructor for this class
		/// </summary>
		public TrendLine()
			: base()
		{
		}

		public override int Find(double x)
		{
			// Returns -1 because a drawn line has no data index.
			return -1;
		}

		/// <summary>
		/// Distance in screen units from the mouse to the line through both endpoints.
		/// </summary>
		public override double MouseDistance(Point p)
		{
			Point mouse = ParentChart.PointToScreen(p);
			Point start = ParentChart.PointToScreen(Start);
			Point end = ParentChart.PointToScreen(End);
			return DistanceFromLine(mouse, start, end);
		}

		public override void FilterPoints()
		{
			AbsoluteFilterPoints();
		}

		public override void AbsoluteFilterPoints()
		{
			// Starts from inverted sentinels; if neither endpoint is inside the window
			// horizontally, Max stays double.MinValue and Min stays double.MaxValue.
			Max = double.MinValue;
			Min = double.MaxValue;
			if (Start.X >= ParentChart.Window.Left)
				if (Start.X <= ParentChart.Window.Right)
				{
					Max = Math.Max(Max, Start.Y);
					Min = Math.Min(Min, Start.Y);
				}
			if (End.X >= ParentChart.Window.Left)
				if (End.X <= ParentChart.Window.Right)
				{
					Max = Math.Max(Max, End.Y);
					Min = Math.Min(Min, End.Y);
				}
		}
		/// <summary>
		/// called when the chart needs to be redrawn
		/// </summary>
		/// <param name="dc">drawingcontext on which to render</param>
		protected override void OnRender(DrawingContext dc)
		{
			FilterPoints();
			if (DoStroke || DoHighlight)
			{
				LineGeometry g = new LineGeometry(ToScreen(Start), ToScreen(End));
				g.Freeze();
				Stroke.Freeze();
				Pen pen = new Pen(Stroke, Thickness) { EndLineCap = PenLineCap.Round, StartLineCap = PenLineCap.Round };
				pen.Freeze();

				Pen penH;
				if (DoHighlight)
				{
					// The highlight is drawn first at four times the thickness so that the normal
					// stroke lies on top.
					penH = new Pen(HighlightColor, 4 * Thickness) { EndLineCap = PenLineCap.Round, StartLineCap = PenLineCap.Round };
					penH.Freeze();
					dc.DrawGeometry(null, penH, g);
				}
				dc.DrawGeometry(null, pen, g);
				if (DoHighlight)
				{
					// Handles of radius 5 mark both endpoints while the line is highlighted.
					dc.DrawEllipse(Stroke, pen, ParentChart.View.PointToScreen(Start), 5, 5);
					dc.DrawEllipse(Stroke, pen, ParentChart.View.PointToScreen(End), 5, 5);
				}
			}
		}


		public override void SourceChanged()
		{
			this.InvalidateVisual();
		}

		public override void Click()
		{
			// The first click sets both points at the mouse and switches to EndPoint, so the
			// following moves stretch the line out from where it was placed.
			if (State == States.First)
			{
				Start = ParentChart.View.PointFromScreen(Mouse.GetPosition(ParentChart));
				End = ParentChart.View.PointFromScreen(Mouse.GetPosition(ParentChart));
				State = States.EndPoint;
			}
			else
			{
				Point mouse = Mouse.GetPosition(ParentChart);
				Point start = ParentChart.View.PointToScreen(Start);
				Point end = ParentChart.View.PointToScreen(End);

				// The start is checked before the end, so it wins when both are within 10 units;
				// away from both, the whole line is grabbed and the mouse position is kept as the
				// drag anchor.
				if (Distance(mouse, start) <= 10)
				{
					State = States.StartPoint;
				}
				else if (Distance(mouse, end) <= 10)
				{
					State = States.EndPoint;
				}
				else
				{
					State = States.Line;
					mousep = ParentChart.View.PointFromScreen(Mouse.GetPosition(ParentChart));
				}
			}
			this.InvalidateVisual();
		}

		/// <summary>
		/// Called when there a mouse is moved over the parent chart
		/// </summary>
		/// <param name="sender">the sender of the event</param>
		/// <param name="e">data regarding the event</param>
		public override void MouseMove(object sender, MouseEventArgs e)
		{
			if (State == States.EndPoint)
			{
				// Writes the stored field directly, using the same Expand conversion as the End
				// setter.
				_End = HideWeekend.Expand(ParentChart.View.PointFromScreen(Mouse.GetPosition(ParentChart)));
			}
			else if (State == States.StartPoint)
			{
				_Start = HideWeekend.Expand(ParentChart.View.PointFromScreen(Mouse.GetPosition(ParentChart)));
			}
			else if (State == States.Line)
			{
				// Shifts both endpoints by the mouse change since the last event, in compressed
				// coordinates. With an anchor X of 10 and a mouse X of 13, both move by 3, and the
				// anchor becomes 13 so the next move is measured from there.
				Point mouse = ParentChart.View.PointFromScreen(Mouse.GetPosition(ParentChart));
				double dx = mouse.X - mousep.X;
				double dy = mouse.Y - mousep.Y;
				Point mStart = Start;
				mStart.X += dx;
				mStart.Y += dy;
				_Start = HideWeekend.Expand(mStart);
				Point mEnd = End;
				mEnd.X += dx;
				mEnd.Y += dy;
				_End = HideWeekend.Expand(mEnd);
				mousep = mouse;
			}
			this.InvalidateVisual();

			// Keeps the line highlighted in any state except First.
			if (State == States.EndPoint || State == States.StartPoint || State == States.Line)
				highlight = true;
		}
	}
}
