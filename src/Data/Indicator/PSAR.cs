/*
 * Computes the Parabolic SAR, a stop level drawn as dots on the price chart. It trails the current
 * trend and flips to the other side when the price crosses it. Calculate takes the first trend
 * from the first two closes, then steps bar by bar. On each step it moves the SAR toward the
 * trend's extreme point by an acceleration factor, which grows by Step with each new extreme, up
 * to Maximum. Output starts at bar 1, so X and Y hold one point fewer than there are bars.
 */
using System;
using System.Collections.Generic;
using ChartSellaVik.Viz;

namespace ChartSellaVik.Data.Indicator
{
    public class PSAR : Indicator
    {
        public List<DateTime> X;
        public List<double> Y;

        public PSAR()
        {
            Info = new IndicatorInfo.IndInfo(2, 1);
            Info.ShortName = "PSAR";
            Info.FullName = "Parabolic SAR";
            Info.Overlay = true;
            Info.NumParam[0] = new IndicatorInfo.NumParam { Name = "Step", Value = 0.02, Min = 0.01, Max = 0.2, Increment = 0.01 };
            Info.NumParam[1] = new IndicatorInfo.NumParam { Name = "Maximum", Value = 0.2, Min = 0.01, Max = 1, Increment = 0.01 };

            Info.LineComponent[0] = new IndicatorInfo.Line
            {
                //tells the chart how to draw the lines given the list of points provided by calculate()
                Source = new LineSource<PSAR, DateTime, double>(this)
                {
                    GetXArray = y => y.X,
                    GetXValue = y => y.ToOADate(),
                    GetYArray = y => y.Y,
                    GetYValue = y => y
                },
                doColor = true,
                Fill = false,
                Type = IndicatorInfo.LineType.Dots
            };
        }
        public override void Calculate()
        {
            X = new List<DateTime>();
            Y = new List<double>();

            // With fewer than two bars there is no first trend to take, so both lists stay empty.
            if (Asset.OHLC.Count < 2)
                return;

            double step = Info.NumParam[0].Value;
            double maximum = Info.NumParam[1].Value;

            // the first trend goes the way of the first two closes
            bool rising = Close(1) >= Close(0);
            double af = step;
            double ep = rising ? High(0) : Low(0); // extreme point of the trend
            double sar = rising ? Low(0) : High(0);

            for (int i = 1; i < Asset.OHLC.Count; i++)
            {
                // Skipped on bar 1, whose SAR stays at bar 0's low or high, because the limit
                // below reads two earlier bars.
                if (i > 1)
                {
                    // Example: in a rising trend with sar 100, ep 110 and af 0.02, the new sar is
                    // 100 + 0.02 × 10 = 100.2.
                    sar += af * (ep - sar);
                    // never inside the range of the two bars before
                    if (rising)
                        sar = Math.Min(sar, Math.Min(Low(i - 1), Low(i - 2)));
                    else
                        sar = Math.Max(sar, Math.Max(High(i - 1), High(i - 2)));
                }

                if (rising ? Low(i) < sar : High(i) > sar)
                {
                    // stop and reverse: the new trend starts from the old extreme point
                    rising = !rising;
                    sar = ep;
                    ep = rising ? High(i) : Low(i);
                    af = step;
                }
                else if (rising ? High(i) > ep : Low(i) < ep)
                {
                    ep = rising ? High(i) : Low(i);
                    // Each new extreme raises af by Step, but never above Maximum. With 0.02 and
                    // 0.2, af reaches the cap after nine new extremes.
                    af = Math.Min(af + step, maximum);
                }

                // The point recorded is the SAR after any reversal on this bar.
                X.Add(Time(i));
                Y.Add(sar);
            }
        }
    }
}
