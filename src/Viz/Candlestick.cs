/*
 * Draws a price series inside a chart window, either as a polyline of closes or as candlesticks
 * built from open, high, low and close. Before each render, FilterPoints decides whether to
 * rebuild FilteredPoints: a rebuild happens when the draw mode changed or the window's left or
 * right edge moved since the last build. The line path keeps only the lowest and highest close of
 * each bucket of source indexes. The candle path keeps the candles in the window plus the one
 * before them, and merges candles that land on the same screen column. Both paths recompute Max
 * and Min, and Find and MouseDistance read the filtered list, not the raw source.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Threading;
using ChartSellaVik.Data;
using ChartSellaVik.Helper;

namespace ChartSellaVik.Viz
{
	/// <summary>
	/// One bar at position X; Point pairs X with Close, which is what line mode draws and what
	/// mouse distance is measured against.
	/// </summary>
	public struct OHLCPoint
	{
		public double Close { get; set; }
		public double Open { get; set; }
		public double High { get; set; }
		public double Low { get; set; }
		public double X { get; set; }

		public DateTime XAsDateTime
		{
			get
			{
				return HideWeekend.ExpandToDateTime(this.X);
			}
		}
		public Point Point
		{
			get
			{
				return new Point(this.X, this.Close);
			}
		}
	}
	public class Candlestick : ChartElement
	{
		/// <summary>
		/// Rebuilt as a new list by FilterPointsLine or FilterPointsCandlestick; indexes returned
		/// by Find refer to this list, not to DataSource.
		/// </summary>
		public List<OHLCPoint> FilteredPoints;
		/// <summary>
		/// Together with right, holds the window edges used by the last line rebuild or candle
		/// rebuild, so FilterPoints can skip work when they are unchanged.
		/// </summary>
		private double left;
		private double right;
		/// <summary>
		/// Records which mode the current FilteredPoints was built for; a mismatch with IsLine
		/// forces a rebuild.
		/// </summary>
		private bool FilteredForLine;

		public static readonly DependencyProperty DownFillProperty =
			DependencyProperty.Register("DownFill", typeof(Brush), typeof(Candlestick));

		public static readonly DependencyProperty UpFillProperty =
			DependencyProperty.Register("UpFill", typeof(Brush), typeof(Candlestick));

		public static readonly DependencyProperty FillProperty =
			DependencyProperty.Register("Fill", typeof(Brush), typeof(Candlestick));

		public static readonly DependencyProperty OutlineProperty =
			DependencyProperty.Register("Outline", typeof(Brush), typeof(Candlestick), new PropertyMetadata(null));

		public IOHLCSource DataSource { get; set; }

		public Brush DownFill
		{
			get
			{
				return (Brush)GetValue(DownFillProperty);
			}
			set
			{
				SetValue(DownFillProperty, value);
			}
		}

		public Brush UpFill
		{
			get
			{
				return (Brush)GetValue(UpFillProperty);
			}
			set
			{
				SetValue(UpFillProperty, value);
			}
		}

		public Brush Fill
		{
			get
			{
				return (Brush)GetValue(FillProperty);
			}
			set
			{
				SetValue(FillProperty, value);
			}
		}

		public Brush Outline
		{
			get
			{
				return (Brush)GetValue(OutlineProperty);
			}
			set
			{
				SetValue(OutlineProperty, value);
			}
		}

		public bool IsLine { get; set; }

		private bool IsFilteredData
		{
			get
			{
				return FilteredPoints != null && FilteredPoints.Count > 0;
			}
		}

		/// <summary>
		/// Returns the first non-NaN X. With exactly one source point it subtracts 1 (and Right
		/// adds 1), so a point at X=5 gives the range 4..6 instead of zero width. NaN when every X
		/// is NaN or the source is empty.
		/// </summary>
		public override double Left
		{
			get
			{
				for (int i = 0; i < DataSource.Count(); i++)
				{
					if (!double.IsNaN(DataSource.X(i)))
						return DataSource.X(i) - (DataSource.Count() == 1 ? 1 : 0);
				}
				return double.NaN;
			}
		}

		public override double Right
		{
			get
			{
				for (int i = DataSource.Count() - 1; i >= 0; i--)
				{
					if (!double.IsNaN(DataSource.X(i)))
						return DataSource.X(i) + (DataSource.Count() == 1 ? 1 : 0);
				}
				return double.NaN;
			}
		}

		public Candlestick()
		{
			IsLine = true;
			Thickness = 2;

			MouseInfoTextFormat = "Open: {0:#,0.####} High: {1:#,0.####} Low: {2:#,0.####}: Close: {3:#,0.####}";
		}

		/// <summary>
		/// Refilters first so that the returned index matches the current FilteredPoints.
		/// </summary>
		public override int Find(double x)
		{
			FilterPoints();
			return Find(FilteredPoints, p => p.X, x);
		}

		/// <summary>
		/// Returns the screen distance from the mouse to the close polyline around the filtered
		/// point found at the mouse X. It is the smallest of the distances to that point and to its
		/// segments toward the previous and next points. It also sets the hover text, and sets the
		/// period label when the source is an Asset. A miss returns infinity.
		/// </summary>
		public override double MouseDistance(Point p)
		{
			int index = Find(p.X);
			if (index == -1)
				return double.PositiveInfinity;

			bool isAsset = DataSource.PointerDataSource() is Asset;
			if (!IsLine)
			{
				MouseInfoText = string.Format("Open: {0:#,0.####} High: {1:#,0.####} Low: {2:#,0.####}: Close: {3:#,0.####}",
					FilteredPoints[index].Open, FilteredPoints[index].High, FilteredPoints[index].Low, FilteredPoints[index].Close);
			}
			else
			{
				MouseInfoText = string.Format("Close: {0:#,0.####}",
					FilteredPoints[index].Close);
			}

			if (isAsset)
			{
				var period = (DataSource.PointerDataSource() as Asset).OHLC.Period.ToString();
				ExtraText = "(" + period + ")";
			}

			// prevIndex is -1 for the first point; the check below skips that segment.
			int prevIndex = index - 1, nextIndex = index + 1;
			Point current = ParentChart.PointToScreen(p);
			Point res = ParentChart.PointToScreen(FilteredPoints[index].Point);

			double dist = Distance(current, res);

		    if (prevIndex != -1)
                dist = Math.Min(DistanceFromLine(
						current,
						ParentChart.PointToScreen(FilteredPoints[prevIndex].Point),
						res),
					dist);

		    if (nextIndex < FilteredPoints.Count)
                dist = Math.Min(DistanceFromLine(
						current,
						res,
						ParentChart.PointToScreen(FilteredPoints[nextIndex].Point)),
					dist);

		    return dist;
		}

		/// <summary>
		/// Mean X gap between kept candles from the last candle rebuild; DrawCandleSticks uses half
		/// of it as the candle width.
		/// </summary>
		double averageDist = 1;
		/// <summary>
		/// Rebuilds unconditionally while holding the lock on the object that PointerDataSource
		/// returns, so the rebuild cannot interleave with other code locking that object.
		/// </summary>
		public override void AbsoluteFilterPoints()
		{
			lock (DataSource.PointerDataSource())
			{
				if (IsLine)
				{
					FilterPointsLine();
					FilteredForLine = true;
				}
				else
				{
					FilterPointsCandlestick(); FilteredForLine = false;

				}
			}

		}

		public override void FilterPoints()
		{
			if (IsLine != this.FilteredForLine)
			{
				this.AbsoluteFilterPoints();
				return;
			}
			// Only horizontal edges are compared, so vertical pans or zooms reuse the existing
			// list.
			if (left == this.ParentChart.Window.Left && right == this.ParentChart.Window.Right)
				return;
			this.AbsoluteFilterPoints();
		}

		private void FilterPointsLine()
		{
			// The list is replaced before the empty check, so an empty source leaves
			// FilteredPoints empty instead of stale.
			this.FilteredPoints = new List<OHLCPoint>();
			if (this.DataSource == null || this.DataSource.Count() == 0)
				return;

			this.left = this.ParentChart.Window.Left;
			this.right = this.ParentChart.Window.Right;
			this.Max = double.MinValue;
			this.Min = double.MaxValue;

			var l_index = locate(this.left);
			var r_index = locate(this.right);

			if (l_index == -1 || r_index == -1)
				return;

			// Index nearest to the first X plus the window width, roughly the number of source
			// points in one window. With X = 0,1,2,… and a width of 100, this gives 100.
			double pointsPerWindow = locate(this.DataSource.X(0) + (this.right - this.left));
			double screenWidth = this.ParentChart.OrigWindow.Right - this.ParentChart.OrigWindow.Left;
			// hgap is the bucket size in source indexes: the points per window divided by
			// OrigWindow's width over 6, rounded up and at least 1. For example, 1000 points with
			// a width of 600 gives 100 buckets and an hgap of 10.
			double hgap = 1;
			if (Math.Ceiling(pointsPerWindow / Math.Max(Math.Round(screenWidth / 6), 1)) > hgap)
				hgap = Math.Ceiling(pointsPerWindow / Math.Max(Math.Round(screenWidth / 6), 1));

			// One extra index on each side lets the line run past the window edges instead of
			// stopping at the first visible point.
			int new_l_index = Math.Max(l_index - 1, 0);
			int new_r_index = Math.Min(r_index + 1, DataSource.Count() - 1);

			this.FilteredPoints.Add(new OHLCPoint() { Close = this.DataSource.Close(new_l_index), X = this.DataSource.X(new_l_index) });
			
			// Max and Min are seeded from the extra left point, even though it may lie outside the
			// window.
			this.Max = this.DataSource.High(new_l_index);
			this.Min = this.DataSource.Low(new_l_index);

			for (int i = new_l_index + 1; i <= new_r_index; i++)
			{
				// Each index divisible by hgap flushes the bucket collected so far.
				if (i % hgap == 0)
					this.AddMinMax();
				if (!double.IsNaN(this.DataSource.X(i)))
				{
					// The >= and <= comparisons make the later point win on equal closes.
					if (this.DataSource.Close(i) >= this.maxP.Close)
						this.maxP = new OHLCPoint() { Close = this.DataSource.Close(i), X = this.DataSource.X(i) };
					if (this.DataSource.Close(i) <= this.minP.Close)
						this.minP = new OHLCPoint() { Close = this.DataSource.Close(i), X = this.DataSource.X(i) };
					// Only points inside the window widen Max and Min.
					if (this.DataSource.X(i) >= this.left && this.DataSource.X(i) <= this.right)
					{
						this.Max = Math.Max(this.DataSource.High(i), this.Max);
						this.Min = Math.Min(this.DataSource.Low(i), this.Min);
					}
				}
			}
			// Flushes the final, partial bucket.
			this.AddMinMax();
		}

		/// <summary>
		/// Binary search for the index whose X is nearest to x, stepping past NaN X values. It
		/// returns -1 only for an empty source, and clamps to the first or last index outside their
		/// X. Example with X = 0,10,20,30 and x=14: Mid 1 (10) sets Low=1 and Mid=2; Mid 2 (20)
		/// sets High=2, giving a gap of 1; 14 is nearer to 10 than to 20, so it returns 1.
		/// </summary>
		int locate(double x)
		{
			int Mid = (DataSource.Count() - 1) / 2, Low = 0, High = DataSource.Count() - 1;

			if (DataSource.Count() == 0)
				return -1;
			if (x <= DataSource.X(Low))
				return 0;
			if (x >= DataSource.X(High))
				return DataSource.Count() - 1;

			while (true)
			{
				// NaN stepping can run past the end; this clamps to the last index.
				if (Mid >= DataSource.Count())
					return DataSource.Count() - 1;
				var midX = DataSource.X(Mid);
				if (double.IsNaN(midX))
					Mid++;
				else
				{
					if (x > midX)
						Low = Math.Max(Low + 1, Mid);
					else if (x < midX)
						High = Math.Min(High - 1, Mid);
					else if (x == midX || double.IsNaN(x))
						return Mid;

					Mid = (Low + High) / 2;

					if (High - Low == 0)
						return Low;
					if (High - Low == 1)
						break;
				}
			}
			// Picks the nearer of the two bracketing indexes; a tie goes to High.
			if (Math.Abs(DataSource.X(Low) - x) < Math.Abs(DataSource.X(High) - x))
				Mid = Low;
			else
				Mid = High;

			return Mid;
		}

		/// <summary>
		/// Running lowest and highest close of the current bucket; a NaN X is the marker for an
		/// empty bucket.
		/// </summary>
		OHLCPoint minP= new OHLCPoint()
		{
			Close = double.MaxValue,
			X = double.NaN,
		}, maxP= new OHLCPoint()
		{
			Close = double.MinValue,
			X = double.NaN,
		};

		//add min and max p
		void AddMinMax()
		{
			// Appends the bucket's extremes in X order so the polyline never steps backward. Equal
			// closes add a single point. Both markers are then reset for the next bucket.
			if (!double.IsNaN(minP.X) && !double.IsNaN(maxP.X))
			{
				if (minP.Close != maxP.Close)
				{
					if (minP.X < maxP.X)
					{
						this.FilteredPoints.Add(minP);
						this.FilteredPoints.Add(maxP);
					}
					else
					{
						this.FilteredPoints.Add(maxP);
						this.FilteredPoints.Add(minP);
					}
				}
				else
					this.FilteredPoints.Add(minP);
				minP = new OHLCPoint()
				{
					Close = double.MaxValue,
					X = double.NaN,
				};
				maxP = new OHLCPoint()
				{
					Close = double.MinValue,
					X = double.NaN,
				};
			}
		}

		/// <summary>
		/// Scans every source index and keeps those whose X lies inside the window. Points whose X
		/// is below the last kept X are skipped. Max, Min and averageDist are updated as it goes.
		/// </summary>
		private void FilterPointsCandlestick()
		{
			this.left = this.ParentChart.Window.Left;
			this.right = this.ParentChart.Window.Right;
			this.Max = double.MinValue;
			this.Min = double.MaxValue;
			this.FilteredPoints = new List<OHLCPoint>();

			averageDist = 0;
			int averageCount = 0;

			for (int i = 0; i < this.DataSource.Count(); i++)
			{
				var x = this.DataSource.X(i);
				if (!double.IsNaN(x))
				{
					if (FilteredPoints.Count > 0)
					{
						if (x < FilteredPoints.Last().X)
							continue;
					}

					if (x >= left && x <= right)
					{
						// At the first visible candle, the preceding index is added too, so the
						// candle at the left edge is still drawn; Max and Min are seeded from it.
						if (FilteredPoints.Count == 0 && i > 0)
						{
							this.AddToFilterPoints(i - 1);
							this.Max = FilteredPoints.Last().High;
							this.Min = FilteredPoints.Last().Low;
						}
						this.AddToFilterPoints(i);
					}
					else if (DataSource.Count() == 1 && i == 0)
					{
						this.AddToFilterPoints(i);
					}
					else
						continue;
					// The gap is added before any merge below, so merged candles still count
					// toward averageDist.
					if (this.FilteredPoints.Count >= 2)
					{
						var dist = FilteredPoints[this.FilteredPoints.Count - 1].X - this.FilteredPoints[this.FilteredPoints.Count - 2].X;
						if (!double.IsNaN(dist))
						{
							averageDist += dist;
							averageCount++;
						}
					}
					if (this.FilteredPoints.Count > 1)
					{
						var last = this.FilteredPoints[this.FilteredPoints.Count - 1];
						var prev = this.FilteredPoints[this.FilteredPoints.Count - 2];

						double difference = this.ParentChart.View.XToScreen(last.X) - this.ParentChart.View.XToScreen(prev.X);

						// When the last two candles map to the same screen X, they fold into one.
						// Example: prev O10 H12 L9 C11 and last O11 H13 L10 C12 give O10 H13 L9
						// C12.
						if (Math.Abs(difference) <= 0)
						{
							last.High = Math.Max(prev.High, last.High);
							last.Low = Math.Min(prev.Low, last.Low);
							last.Open = prev.Open;
							// OHLCPoint is a struct, so the modified copy must be written back to
							// the list.
							this.FilteredPoints[this.FilteredPoints.Count - 1] = last;
							this.FilteredPoints.RemoveAt(this.FilteredPoints.Count - 2);
						}
					}
					if (this.FilteredPoints.Count > 0)
					{
						if (this.FilteredPoints.Last().High > this.Max)
							this.Max = this.FilteredPoints.Last().High;
						if (this.FilteredPoints.Last().Low < this.Min)
							this.Min = this.FilteredPoints.Last().Low;
					}
					if (x > right)
						break;
				}
			}
			// With fewer than two kept candles this divides 0 by 0, giving NaN; DrawCandleSticks
			// replaces the width when there is exactly one point.
			averageDist /= averageCount;
		}

		private void AddToFilterPoints(int index)
		{
			this.FilteredPoints.Add(new OHLCPoint()
			{
				X = this.DataSource.X(index),
				Open = this.DataSource.Open(index),
				Close = this.DataSource.Close(index),
				High = this.DataSource.High(index),
				Low = this.DataSource.Low(index)
			});
		}

		/// <summary>
		/// Refilters (a no-op when nothing changed) and then draws in the current mode.
		/// </summary>
		protected override void OnRender(DrawingContext dc)
		{
			this.FilterPoints();

			if (!IsLine)
				DrawCandleSticks(dc);
			else
				DrawLine(dc);
		}

		private void DrawLine(DrawingContext dc)
		{
			// Line mode inherits the parent's edge mode, while candle mode forces aliased edges.
			this.SetValue(RenderOptions.EdgeModeProperty, this.Parent.GetValue(RenderOptions.EdgeModeProperty));
			
			if(this.IsFilteredData)
			{
				if (this.Fill != null && this.Fill != Brushes.Transparent)
				{
					var geometry = new StreamGeometry();
					using (var geometryContext = geometry.Open())
					{
						// The fill polygon runs from Window.Top under the first point, through
						// every point, and back to Window.Top under the last point.
						geometryContext.BeginFigure(this.ParentChart.View.PointToScreen(new Point(this.FilteredPoints.First().X, this.ParentChart.Window.Top)), true, true);
						for (int i = 0; i < this.FilteredPoints.Count; i++)
						{
							geometryContext.LineTo(this.ParentChart.View.PointToScreen(this.FilteredPoints[i].Point), true, true);
						}
						geometryContext.LineTo(this.ParentChart.View.PointToScreen(new Point(this.FilteredPoints.Last().X, this.ParentChart.Window.Top)), true, true);
					}
					geometry.Freeze();
					this.Fill.Freeze();
					dc.DrawGeometry(this.Fill, null, geometry);
				}

				var streamGeometry = new StreamGeometry();

				if ((this.Stroke != null && this.Stroke != Brushes.Transparent) || this.DoHighlight)
				{
					using (var geometryContext = streamGeometry.Open())
					{
						// The figure starts at the first point and LineTo revisits it, so the
						// first segment has zero length.
						geometryContext.BeginFigure(ParentChart.View.PointToScreen(FilteredPoints.First().Point), true,
							false);
						for (int i = 0; i < FilteredPoints.Count; i++)
						{
							geometryContext.LineTo(ParentChart.View.PointToScreen(FilteredPoints[i].Point), true,
								true);
						}
					}
					streamGeometry.Freeze();
					// The highlight pen is four times thicker and is drawn first, so the normal
					// stroke sits on top of it.
					if (DoHighlight)
					{
						HighlightColor.Freeze();
						dc.DrawGeometry(null, new Pen(HighlightColor, Thickness * 4), streamGeometry);
					}

					if (Stroke != null && Stroke != Brushes.Transparent)
					{
						this.Stroke.Freeze();
						dc.DrawGeometry(null, new Pen(Stroke, Thickness), streamGeometry);
					}
				}
			}
		}

		private void DrawCandleSticks(DrawingContext dc)
		{
			this.SetValue(RenderOptions.EdgeModeProperty, EdgeMode.Aliased);
			
			if(this.IsFilteredData)
			{
				// Candle width in data units is half the average gap; a lone candle instead gets
				// one twentieth of the window width.
				var candleWidth = this.averageDist / 2;

				if (this.FilteredPoints.Count == 1)
					candleWidth = this.ParentChart.Window.Width / 20;
				// Converts the width to screen units. Bodies are drawn only when that width is at
				// least 3, otherwise each candle is a single high-to-low line.
				var candleWidthTransformed = this.ParentChart.View.Transform.TransformBounds(new Rect(0, 0, candleWidth, 1)).Width;
				var candleWidthTransformedGreaterThan3 = candleWidthTransformed >= 3;

				Brush pUpFill;
				if (this.DoHighlight)
					pUpFill = HighlightColor;
				else
					pUpFill = this.UpFill;
				pUpFill.Freeze();
				Brush pDownFill;
				if (this.DoHighlight)
					pDownFill = HighlightColor;
				else
					pDownFill = this.DownFill;
				pDownFill.Freeze();


				var penUp = new Pen(pUpFill, 1);
				penUp.Freeze();
				var penDown = new Pen(pDownFill, 1);
				penDown.Freeze();

				// A null Outline makes each body's border the same brush as its fill.
				var outlinePenUp = new Pen(Outline == null ? pUpFill : Outline, 1);
				outlinePenUp.Freeze();
				var outlinePenDown = new Pen(Outline == null ? pDownFill : Outline, 1);
				outlinePenDown.Freeze();

				foreach (OHLCPoint point in this.FilteredPoints)
				{
					// Close equal to Open counts as down.
					bool up = point.Close > point.Open;
					double height = Math.Abs(point.Close - point.Open);

					var bodyFill = up ? pUpFill : pDownFill;
					var wickPen = up ? penUp : penDown;
					var outlinePen = up ? outlinePenUp : outlinePenDown;

					if (candleWidthTransformedGreaterThan3)
					{
						var lineGeometry = new LineGeometry(ToScreen(new Point(point.X, point.High)), ToScreen(new Point(point.X, Math.Max(point.Open, point.Close))));
						lineGeometry.Freeze();
						dc.DrawGeometry(null, wickPen, lineGeometry);

						lineGeometry = new LineGeometry(ToScreen(new Point(point.X, point.Low)), ToScreen(new Point(point.X, Math.Min(point.Open, point.Close))));
						lineGeometry.Freeze();
						dc.DrawGeometry(null, wickPen, lineGeometry);

						Rect rect;
						// The body rectangle starts at the lower of open and close with height
						// |close-open| in data space. TransformBounds returns its axis-aligned
						// screen box.
						if (up)
							rect = new Rect(point.X - candleWidth / 2, point.Open, candleWidth, height);
						else
							rect = new Rect(point.X - candleWidth / 2, point.Close, candleWidth, height);

						rect = this.ParentChart.View.Transform.TransformBounds(rect);

						var rectangle = new RectangleGeometry(rect, 0, 0);
						rectangle.Freeze();
						dc.DrawGeometry(bodyFill, outlinePen, rectangle);
					}
					else
					{
						var lineGeometry = new LineGeometry(ToScreen(new Point(point.X, point.High)), ToScreen(new Point(point.X, point.Low)));
						lineGeometry.Freeze();
						dc.DrawGeometry(null, wickPen, lineGeometry);
					}
				}
			}
		}

		/// <summary>
		/// Forces a rebuild whatever the window edges are, then schedules a redraw.
		/// </summary>
		public override void SourceChanged()
		{
			this.AbsoluteFilterPoints();
			this.InvalidateVisual();
		}
	}
}
