/*
 * Computes a simple moving average of closing prices into X and Y, which the single line reads
 * through its LineSource. Calculate rebuilds both lists on each call. It leaves them empty when
 * there are fewer bars than the period, copies the closes unchanged when the period is 1, and
 * otherwise slides a window across the bars.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ChartSellaVik.Viz;

namespace ChartSellaVik.Data.Indicator
{
    public class SMA : Indicator
    {

        public List<DateTime> X;
        public List<double> Y;

        public SMA()
        {
            Info = new IndicatorInfo.IndInfo(1, 1);
            Info.ShortName = "SMA";
            Info.FullName = "Simple Moving Average";
            Info.Overlay = true;
            Info.NumParam[0] = new IndicatorInfo.NumParam { Name = "Period", Value = 10, Min = 1, Max = 300, Increment = 1 };

            Info.LineComponent[0] = new IndicatorInfo.Line
            {
                //tells the chart how to draw the lines given the list of points provided by calculate()
                Source = new LineSource<SMA, DateTime, double>(this)
                {
                    GetXArray = y => y.X,
                    GetXValue = y => y.ToOADate(),
                    GetYArray = y => y.Y,
                    GetYValue = y => y
                },
                doColor = true,
                Fill = true
            };
        }
        public override void Calculate()
        {
            X = new List<DateTime>();
            Y = new List<double>();

            int period = (int)Info.NumParam[0].Value;

            if (Asset.OHLC.Count < period)
                return;

            // A one-bar average equals the close, so each bar is copied and the window arithmetic
            // is skipped.
            if (period == 1)
            {
                for (int i = 0; i < Asset.OHLC.Count; i++)
                {
                    X.Add(Asset.OHLC.Time(i));
                    Y.Add(Asset.OHLC.Close(i));
                }
                return;
            }
            double currentSum = double.NaN;
            // Starts at the first full window. The first pass sums period closes; later passes
            // turn the stored mean back into a sum, drop Close(i - period) and add Close(i).
            for (int i = period - 1; i < Asset.OHLC.Count; i++)
            {
                if (double.IsNaN(currentSum))
                {
                    currentSum = 0;
                    for (int p = 0; p < period; p++)
                        currentSum += Asset.OHLC.Close(i - p);
                }
                else //try to improve the computation by incrementally recomputing insted of going through all the time
                {
                    currentSum = currentSum * period - Asset.OHLC.Close(i - period); // remove xt-10  part2
                    currentSum = currentSum + Asset.OHLC.Close(i); // add xt  part1
                }
                // currentSum now holds the mean, which the next iteration relies on when it
                // multiplies by period.
                currentSum = currentSum / period;
                // Each point is stamped with Time(i), the same index as the window's newest close.
                X.Add(Time(i));
                Y.Add(currentSum);
            }
        }
    }
}
