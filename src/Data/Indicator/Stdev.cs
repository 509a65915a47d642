/*
 * Computes a rolling population standard deviation of closing prices into X and Y for a single
 * filled line, with Overlay off. Calculate rebuilds both lists each time. The mean of each window
 * is updated incrementally, while the deviation itself is recomputed over the full window.
 */
using System;
using System.Collections.Generic;
using ChartSellaVik.Viz;

namespace ChartSellaVik.Data.Indicator
{
    public class Stdev : Indicator
    {
        public List<DateTime> X;
        public List<double> Y;

        public Stdev()
        {
            Info = new IndicatorInfo.IndInfo(1, 1);
            Info.ShortName = "Stdev";
            Info.FullName = "Standard Deviation";
            Info.Overlay = false;
            // Period has a minimum of 2, since a one-bar window always has a deviation of 0.
            Info.NumParam[0] = new IndicatorInfo.NumParam { Name = "Period", Value = 10, Min = 2, Max = 300, Increment = 1 };

            Info.LineComponent[0] = new IndicatorInfo.Line
            {
                //tells the chart how to draw the lines given the list of points provided by calculate()
                Source = new LineSource<Stdev, DateTime, double>(this)
                {
                    GetXArray = y => y.X,
                    GetXValue = y => y.ToOADate(),
                    GetYArray = y => y.Y,
                    GetYValue = y => y
                },
                doColor = true,
                Fill = true,
                OscillateAroundZero = false
            };
        }
        public override void Calculate()
        {
            X = new List<DateTime>();
            Y = new List<double>();
            double currentSum = double.NaN;
            double stdev = double.NaN;
            int period = (int)Info.NumParam[0].Value;

            // There is no early return: with fewer bars than the period the loop never runs and
            // both lists stay empty.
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
                    // currentSum holds the previous mean, so it is multiplied back into a sum
                    // before the oldest close leaves and the newest enters.
                    currentSum = currentSum * period - Asset.OHLC.Close(i - period); // remove xt-10  part2
                    currentSum += Asset.OHLC.Close(i); // add xt  part1
                }
                currentSum = currentSum / period;

                stdev = 0;

                // Sums squared distances over the window ending at i, then divides by period to
                // give the population rather than the sample deviation. Closes 2, 4, 6 give
                // sqrt((4+0+4)/3), about 1.63.
                for (int p = i - period + 1; p <= i; p++)
                {
                    stdev += Math.Pow(Asset.OHLC.Close(p) - currentSum, 2);
                }
                stdev = Math.Sqrt(stdev / period);

                Y.Add(stdev);
                X.Add(Asset.OHLC.Time(i));
            }
        }

    }
}
