/*
 * Traces alternating swing highs and lows as a zigzag of points. Starting about a tenth of the way
 * into the series, each bar is tested against the highest high and lowest low of a lookback window
 * that shrinks over the series. A break either starts a new swing point or pushes the current one
 * further. The last flag carries the direction of the newest point between iterations and is reset
 * on each Calculate.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ChartSellaVik.Data.IndicatorInfo;
using ChartSellaVik.Viz;
using System.Windows;

namespace ChartSellaVik.Data.Indicator
{
    public class AutoSwing : Indicator
    {
        public List<DateTime> X;
        public List<double> Y;

        /// <summary>
        /// end is the lookback reached at the final bar; last is true when the newest point in Y is
        /// a swing high.
        /// </summary>
        public double end = 2;
        public bool last = false;

        public AutoSwing()
        {
            Info = new IndInfo(0, 1);
            Info.ShortName = "Auto Swings";
            Info.FullName = "Automatic Swings";
            Info.Overlay = true;

            Info.LineComponent[0] = new IndicatorInfo.Line
            {
                Source = new LineSource<AutoSwing, DateTime, double>(this)
                {
                    GetXArray = y => y.X,
                    GetXValue = y => y.ToOADate(),
                    GetYArray = y => y.Y,
                    GetYValue = y => y,
                },
                doColor = true,
                Fill = true
            };
        }

        public override void Calculate()
        {
            X = new List<DateTime>();
            Y = new List<double>();
            last = false;
            // min is both the first bar tested and the starting lookback. For example, 200 bars
            // give min 20 and step 0.09, so bar 20 looks back 18 bars and bar 199 looks back 2.
            double min = Math.Round(Asset.OHLC.Count * 0.1);
            double step = (min - end) / Asset.OHLC.Count;
            for (int i = (int)min; i < Asset.OHLC.Count; i++)
            {
                int lookback = (int)Math.Round(min - i * step);
                double maxH = double.MinValue;
                for (int j = i - lookback; j < i; j++)
                {
                    maxH = Math.Max(maxH, High(j));
                }
                double minL = double.MaxValue;
                for (int j = i - lookback; j < i; j++)
                {
                    minL = Math.Min(minL, Low(j));
                }
                // A break also counts when it passes Y[Count-2], the previous swing of the same
                // kind, even if the window alone would not trigger it.
                bool maxHb = (High(i) > maxH) || ((!last) && (Y.Count>1) && (High(i) > Y[Y.Count - 2]));
                bool minLb = (Low(i) < minL) || ((last) && (Y.Count > 1) && (Low(i) < Y[Y.Count - 2]));
                // When a bar breaks both ways, the current direction wins, so the swing in
                // progress is extended rather than reversed.
                if (maxHb && minLb)
                {
                    if (last) minLb = false;
                    if (!last) maxHb = false;
                }

                if (maxHb)
                {
                    // A high after a low appends a new point; a higher high after a high moves the
                    // existing point, which keeps highs and lows alternating.
                    if (Y.Count == 0 || !last)
                    {
                        Y.Add(High(i));
                        X.Add(Time(i));
                    }
                    else if (last && High(i) > Y[Y.Count - 1])
                    {
                        Y[Y.Count - 1] = High(i);
                        X[X.Count - 1] = Time(i);
                    }
                    last = true;
                }
                else if (minLb)
                {
                    if (Y.Count == 0 || last)
                    {
                        Y.Add(Low(i));
                        X.Add(Time(i));
                    }
                    else if (!last && Low(i) < Y[Y.Count - 1])
                    {
                        Y[Y.Count - 1] = Low(i);
                        X[X.Count - 1] = Time(i);
                    }
                    last = false;
                }
            }
        }
    }
}
