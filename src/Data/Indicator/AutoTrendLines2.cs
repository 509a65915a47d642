/*
 * Finds automatic support and resistance lines for the loaded asset. Calculate first runs
 * CalculatePossibleLines, which takes swing points from an AutoSwing pass and pairs same-kind
 * swings into candidate lines. It keeps only lines that no in-between or later candle body
 * crosses, and drops those whose extension to the last bar ends too far from the last close,
 * measured in ATR units. CalcualteConflicts then measures the angle between every pair of kept
 * lines and marks near-parallel ones in ConflictIndex instead of deleting them. Both passes share
 * the Resistance and Support lists, so the conflict pass must run after the line pass.
 */
using ChartSellaVik.Helper;
using ChartSellaVik.Viz;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace ChartSellaVik.Data.Indicator
{
	public class AutoTrendLines2 : Indicator
	{
		/// <summary>
		/// Limits, in multiples of the average true range, on how far a line's end at the last bar
		/// may lie from the last close: 5 applies to rising or flat resistance and falling or flat
		/// support, 15 to the opposite slopes.
		/// </summary>
		static double ATRMultipleOposite = 5;
		static double ATRMultiple = 15;
		/// <summary>
		/// A candidate line in compressed chart coordinates; a conflict is recorded on the line
		/// itself rather than by removing it from its list.
		/// </summary>
		public class Line
		{
			/// <summary>
			/// standart point in graph with HiddenWeekend
			/// </summary>
			public Point Start { get; set; }
			/// <summary>
			/// standart point in graph with HiddenWeekend
			/// </summary>
			public Point End { get; set; }
			public double Slope
			{
				get
				{
					return (End.Y - Start.Y)
						/ (End.X - Start.X);
				}
			}
			public double Length { get { return Math.Sqrt(Math.Pow(Start.X - End.X, 2) + Math.Pow(Start.Y - End.Y, 2)); } }
			/// <summary>
			/// Angle in degrees between two lines from their slopes, tan θ = (m1 − m2)/(1 + m1·m2)
			/// with m1 the larger slope; the absolute value keeps the result between 0 and 90. For
			/// slopes 1 and 0 this is atan(1) = 45°.
			/// </summary>
			public static double Angle(Line a, Line b)
			{
				double m2 = Math.Min(a.Slope, b.Slope);
				double m1 = Math.Max(a.Slope, b.Slope);
				double angle = (m1 - m2) / (1 + m2 * m1);
				angle = Math.Atan(angle);
				return Math.Abs(angle * 180 / Math.PI);
			}

			public bool HasConflict { get { return ConflictIndex.Count > 0; } }

			/// <summary>
			/// Indices, in the same Resistance or Support list, of the lines this one lost a
			/// comparison to; a non-empty list marks the line as conflicting.
			/// </summary>
			public List<int> ConflictIndex = new List<int>();
		}
		public List<Line> Resistance;
		public List<Line> Support;

		/// <summary>
		/// Swing points, with X holding times and Y prices; the loops below step by two, treating
		/// every other swing as the same kind.
		/// </summary>
		private AutoSwing swings;

		/// <summary>
		/// Price bar copied for one swing point, so the body tests can use its open and close.
		/// </summary>
		public class Candle
		{
			public double High { get; set; }
			public double Low { get; set; }
			public double Open { get; set; }
			public double Close { get; set; }
			public DateTime Time { get; set; }
			public Candle() { }
			public Candle(double Open, double High, double Low, double Close, DateTime Time)
			{
				this.Open = Open;
				this.Close = Close;
				this.High = High;
				this.Low = Low;
				this.Time = Time;
			}
		}
		public AutoTrendLines2()
		{
			Info = new IndicatorInfo.IndInfo();
			Info.ShortName = "Auto Trend Lines";
			Info.FullName = "Automatic Trend Lines";
			Info.Overlay = true;
			Info.doThickness = false;
			Info.ForRegisteredOnly = true;
		}

		public override void Calculate()
		{
			DateTime start = Timer.Start;
			CalculatePossibleLines();
			CalcualteConflicts();
			Timer.pStop(start);
		}

		private void CalculatePossibleLines()
		{
			Resistance = new List<Line>();
			Support = new List<Line>();

			swings = new AutoSwing();
			swings.end = 2;
			swings.Load(Asset);
			swings.Calculate();

			// Pairs each swing with the OHLC bar of the same time; i only moves forward, so swing
			// times are expected in chart order.
			var pCandles = new List<Candle>();
			for (int c = 0, i = 0; c < swings.X.Count; c++)
			{
				while (i < OHLC.Count && swings.X[c] != OHLC.Time(i)) i++;
				pCandles.Add(new Candle(OHLC.Open(i), OHLC.High(i), OHLC.Low(i), OHLC.Close(i), OHLC.Time(i)));
			}

			int res = 1;//will start look at resistance
			int sup = 1;//will start look at support
			// If swing 2 is higher than swing 1, even indices are treated as highs, so resistance
			// starts at 2 and support at 1; otherwise the roles swap. Index 0 is never a start
			// point.
			if (swings.Y[2] > swings.Y[1])
				res = 2;
			else
				sup = 2;
			//find Average True Range ATR
			double ATR = 0;
			// True range per bar is the largest of high − low, |high − previous close| and |low −
			// previous close|; high 10, low 8 and previous close 11 give max(2, 1, 3) = 3. Bar 0
			// has no previous close, so the average is over Count − 1 bars.
			for (int i = 1; i < OHLC.Count; i++)
			{
				double d = High(i) - Low(i);
				d = Math.Max(d, Math.Abs(High(i) - Close(i - 1)));
				d = Math.Max(d, Math.Abs(Low(i) - Close(i - 1)));
				ATR += d;
			}
			ATR = ATR / (OHLC.Count - 1);

			#region Resistance
			// Every pair of same-kind swings i < i2 defines a candidate; the last swing is never
			// an endpoint and is left out of the checks.
			for (int i = res; i < swings.Y.Count - 1; i += 2)
			{
				var StartPoint = new Point(HideWeekend.Compress(swings.X[i]), swings.Y[i]);
				for (int i2 = i + 2; i2 < swings.Y.Count - 1; i2 += 2)
				{
					var EndPoint = new Point(HideWeekend.Compress(swings.X[i2]), swings.Y[i2]);
					var slope = (EndPoint.Y - StartPoint.Y) / (EndPoint.X - StartPoint.X);
					// LineRes takes a compressed X, while LineTime compresses a swing time first;
					// both evaluate the line through the two swings.
					Func<double, double> LineRes = (double x) => { return StartPoint.Y + slope * (x - StartPoint.X); };
					Func<DateTime, double> LineTime = (DateTime x) => { return StartPoint.Y + slope * (HideWeekend.Compress(x) - StartPoint.X); };
					bool noConflict = true;

					// Rejects the line if any same-kind swing strictly between its two points has
					// a candle body top above it.
					for (int c = i + 2; c < i2; c += 2)
						if (Math.Max(pCandles[c].Close, pCandles[c].Open) > LineTime(swings.X[c]))
						{
							noConflict = false;
							break;
						}

					if (noConflict)
					{
						noConflict = true;
						// The line must also stay above the body tops of later same-kind swings,
						// up to the one before last.
						for (int c = i2 + 2; c < swings.Y.Count - 1; c += 2)
							if (Math.Max(pCandles[c].Close, pCandles[c].Open)
								> LineTime(swings.X[c]))
							{
								noConflict = false;
								break;
							}
						if (noConflict)
						{
							// Extends the accepted line to the last bar so that it reaches the
							// current price.
							EndPoint.X = (HideWeekend.Compress(OHLC.Time(OHLC.Count - 1)));
							EndPoint.Y = (LineRes(EndPoint.X));
							// With a last close of 100 and an ATR of 2, a rising or flat line
							// ending above 110 is dropped, while a falling one is dropped only
							// above 130.
							if (slope >= 0 && OHLC.Close(OHLC.Count - 1) + ATRMultipleOposite * ATR < EndPoint.Y)
								continue;

							if (slope < 0 && OHLC.Close(OHLC.Count - 1) + ATRMultiple * ATR < EndPoint.Y)
								continue;

							Resistance.Add(new Line
							{
								Start = StartPoint,
								End = EndPoint,
							});
						}
					}
				}
			}
			#endregion
			#region Support
			// Mirror of the resistance pass: body bottoms must not fall below the line.
			for (int i = sup; i < swings.Y.Count - 1; i += 2)
			{
				var StartPoint = new Point(HideWeekend.Compress(swings.X[i]), swings.Y[i]);
				for (int i2 = i + 2; i2 < swings.Y.Count - 1; i2 += 2)
				{
					var EndPoint = new Point(HideWeekend.Compress(swings.X[i2]), swings.Y[i2]);
					var slope = (EndPoint.Y - StartPoint.Y) / (EndPoint.X - StartPoint.X);
					Func<double, double> LineRes = (double x) => { return StartPoint.Y + slope * (x - StartPoint.X); };
					Func<DateTime, double> LineTime = (DateTime x) => { return StartPoint.Y + slope * (HideWeekend.Compress(x) - StartPoint.X); };
					bool noConflict = true;

					for (int c = i + 2; c < i2; c += 2)
						if (Math.Min(pCandles[c].Close, pCandles[c].Open) < LineTime(swings.X[c]))
						{
							noConflict = false;
							break;
						}

					if (noConflict)
					{
						noConflict = true;
						// Unlike the resistance pass, this checks every later swing of either
						// kind, starting right after i2.
						for (int c = i2 + 1; c < swings.Y.Count - 1; c ++)
						{
							bool belowLine = Math.Min(pCandles[c].Close, pCandles[c].Open)
								< LineTime(swings.X[c]);
							Debug.WriteLine(swings.X[i].ToString() + " " + belowLine);
							if (Math.Min(pCandles[c].Close, pCandles[c].Open)
								< LineTime(swings.X[c]))
							{
								noConflict = false;
								break;
							}
						}
						if (noConflict)
						{
							EndPoint.X = (HideWeekend.Compress(OHLC.Time(OHLC.Count - 1)));
							EndPoint.Y = LineRes(EndPoint.X);
							// Drops falling or flat support that ends more than 5 ATR below the
							// last close, and rising support that ends more than 15 ATR below it.
							if (slope <= 0 && OHLC.Close(OHLC.Count - 1) - ATRMultipleOposite * ATR > EndPoint.Y)
								continue;

							if (slope > 0 && OHLC.Close(OHLC.Count - 1) - ATRMultiple * ATR > EndPoint.Y)
								continue;
							Support.Add(new Line
							{
								Start = StartPoint,
								End = EndPoint,
							});
						}
					}
				}
			}
			#endregion
		}

		/// <summary>
		/// Angles sorted from largest to smallest, with Lines holding the matching pair of indices
		/// at the same position.
		/// </summary>
		public class AngleList
		{
			public List<double> Angles = new List<double>();
			public List<int[]> Lines = new List<int[]>();
			public int Count { get { return Angles.Count; } }
			public void Add(double angle, int[] lines)
			{
				if (Angles.Count == 0)
				{
					Angles.Add(angle);
					Lines.Add(lines);
					return;
				}

				// Inserts before the first smaller angle, so an equal angle goes after the
				// existing ones.
				for (int i = 0; i < Angles.Count; i++)
					if (angle > Angles[i])
					{
						Angles.Insert(i, angle);
						Lines.Insert(i, lines);
						return;
					}
				Angles.Add(angle);
				Lines.Add(lines);
			}
		}

		private void CalcualteConflicts()
		{
			AngleList ResistanceIntersections = new AngleList();
			AngleList SupportIntersections = new AngleList();
			// Each ordered pair is added, so every unordered pair appears twice, once as (i, i2)
			// and once as (i2, i).
			for (int i = 0; i < Resistance.Count; i++)
				for (int i2 = 0; i2 < Resistance.Count; i2++)
					if (i != i2)
						ResistanceIntersections.Add(Line.Angle(Resistance[i], Resistance[i2]), new int[] { i, i2 });

			for (int i = 0; i < Support.Count; i++)
				for (int i2 = 0; i2 < Support.Count; i2++)
					if (i != i2)
						SupportIntersections.Add(Line.Angle(Support[i], Support[i2]), new int[] { i, i2 });

			int remaining = Resistance.Count;
			// Walks from the smallest angle upward, so the most nearly parallel pairs are handled
			// first. A pair is acted on only if neither line is already marked, and marking stops
			// once four unmarked lines remain.
			for (int i = ResistanceIntersections.Count - 1; i >= 0; i--)
			{
				int l1 = ResistanceIntersections.Lines[i][0];
				int l2 = ResistanceIntersections.Lines[i][1];
				if (!Resistance[l1].HasConflict
					&& !Resistance[l2].HasConflict
					&& remaining > 4 && RemoveOne(Resistance, l1, l2))
					remaining--;
			}
			remaining = Support.Count;
			for (int i = SupportIntersections.Count - 1; i >= 0; i--)
			{
				int l1 = SupportIntersections.Lines[i][0];
				int l2 = SupportIntersections.Lines[i][1];
				if (Support[l1].ConflictIndex.Count <= 0
					&& Support[l2].ConflictIndex.Count <= 0
					&& remaining > 4 && RemoveOne(Support, l1, l2))
					remaining--;
			}
		}

		/// <summary>
		/// Marks the line that starts later, or the shorter one if both start at the same X, and
		/// stores the other line's index on it. Returns false and marks nothing when start and
		/// length are both equal, so the caller's count is not lowered.
		/// </summary>
		private bool RemoveOne(List<Line> lines, int a, int b)
		{
			if (lines[a].Start.X < lines[b].Start.X)
			{
				lines[b].ConflictIndex.Add(a);
				return true;
			}
			if (lines[b].Start.X < lines[a].Start.X)
			{
				lines[a].ConflictIndex.Add(b);
				return true;
			}

			if (lines[b].Length < lines[a].Length)
			{
				lines[b].ConflictIndex.Add(a);
				return true;
			}
			if (lines[a].Length < lines[b].Length)
			{
				lines[a].ConflictIndex.Add(b);
				return true;
			}

			return false;
		}

		/// <summary>
		/// Euclidean distance between two points, the same measure Line.Length uses.
		/// </summary>
		public static double Distance(Point start, Point end)
		{
			return Math.Sqrt(Math.Pow(start.X - end.X, 2) + Math.Pow(start.Y - end.Y, 2));
		}
	}

}
