/*
 * Computes Bollinger Bands over the asset's closing prices and tells the chart how to draw them.
 * The constructor registers two numeric parameters, three lines reading the high, low and sma
 * lists against X, and a shaded area between the two bands. Calculate rebuilds those lists from
 * Asset.OHLC. Each LineSource lambda reads the fields whenever it is called, so the chart sees
 * whatever lists the latest Calculate assigned. The lists stay null until Calculate first runs.
 */
using System;
using System.Collections.Generic;
using ChartSellaVik.Viz;

namespace ChartSellaVik.Data.Indicator
{
    public class BollingerBands : Indicator
    {
        public List<DateTime> X;
        public List<double> sma;
        public List<double> high;
        public List<double> low;
        /// <summary>
        /// Holds one entry per output point: the population standard deviation of that window.
        /// Calculate fills it, but no line here draws it.
        /// </summary>
        public List<double> stddev;

        public BollingerBands()
        {
            Info = new IndicatorInfo.IndInfo(2, 3);
            Info.ShortName = "BB";
            Info.FullName = "Bollinger Bands";
            Info.Overlay = true;
            Info.NumParam[0] = new IndicatorInfo.NumParam { Name = "Period", Value = 10, Min = 1, Max = 300, Increment = 1 };
            Info.NumParam[1] = new IndicatorInfo.NumParam { Name = "Deviations", Value = 2, Min = 1, Max = 5, Increment = 0.1 };

            // Marks the middle average line, LineComponent[2], as the main line. Both bands point
            // at it through ColorBindIndex = 2.
            Info.MainLineIndex = 2;

            Info.LineComponent[0] = new IndicatorInfo.Line
            {
                //tells the chart how to draw the lines given the list of points provided by calculate()
                Source = new LineSource<BollingerBands, DateTime, double>(this)
                {
                    GetXArray = y => y.X,
                    GetXValue = y => y.ToOADate(),
                    GetYArray = y => y.high,
                    GetYValue = y => y
                },
                doColor = false,
                Fill = false,
                ColorBindIndex = 2,
                Name = "BB High Band",
                Color = "Color1"
            };

            Info.LineComponent[1] = new IndicatorInfo.Line
            {
                //tells the chart how to draw the lines given the list of points provided by calculate()
                Source = new LineSource<BollingerBands, DateTime, double>(this)
                {
                    GetXArray = y => y.X,
                    GetXValue = y => y.ToOADate(),
                    GetYArray = y => y.low,
                    GetYValue = y => y
                },
                doColor = false,
                ColorBindIndex = 2,
                Fill = false,
                Name = "BB Low Band",
                Color = "Color1"
            };

            Info.LineComponent[2] = new IndicatorInfo.Line
            {
                //tells the chart how to draw the lines given the list of points provided by calculate()
                Source = new LineSource<BollingerBands, DateTime, double>(this)
                {
                    GetXArray = y => y.X,
                    GetXValue = y => y.ToOADate(),
                    GetYArray = y => y.sma,
                    GetYValue = y => y
                },
                doColor = true,
                Fill = false,
                Name = "BB",
                Color = "Color1"
            };

            Info.AreaSingleColorComponent = new IndicatorInfo.AreaSingleColor[1];
            // Shades the region between LineComponent 0, the high band, and LineComponent 1, the
            // low band.
            Info.AreaSingleColorComponent[0] = new IndicatorInfo.AreaSingleColor
            {
                HighIndex = 0,
                LowIndex = 1
            };
        }
        public override void Calculate()
        {
            X = new List<DateTime>();
            sma = new List<double>();
            high = new List<double>();
            low = new List<double>();
            stddev = new List<double>();

            double currentSum = double.NaN;
            double stdev = double.NaN;
            // The period is truncated to an int. Output starts at index period - 1, the first bar
            // with a full window. With fewer bars than the period the loop never runs and every
            // list stays empty.
            int period = (int)Info.NumParam[0].Value;
            double deviations = Info.NumParam[1].Value;

            for (int i = period - 1; i < Asset.OHLC.Count; i++)
            {
                // NaN marks the first window, which is summed directly. Each later window is
                // updated from the previous mean.
                if (double.IsNaN(currentSum))
                {
                    currentSum = 0;
                    for (int p = 0; p < period; p++)
                        currentSum += Asset.OHLC.Close(i - p);
                }
                else //try to improve the computation by incrementally recomputing insted of going through all the time
                {
                    // currentSum holds the previous mean here, so multiplying by period restores
                    // the window sum before the oldest close drops out. With period 3 and closes
                    // 1, 2, 3, 4, the first mean is 2, then 2*3 - 1 + 4 = 9, giving 3.
                    currentSum = currentSum * period - Asset.OHLC.Close(i - period); // remove xt-10  part2
                    currentSum += Asset.OHLC.Close(i); // add xt  part1
                }
                // From here on currentSum is the mean of the window ending at i, not a sum.
                currentSum = currentSum / period;

                stdev = 0;

                // Sums squared distances from the mean over the same window. Dividing by period
                // rather than period - 1 gives the population deviation. Closes 1, 2, 3 give
                // sqrt((1+0+1)/3), about 0.816, so with 2 deviations the bands sit near 3.63 and
                // 0.37.
                for (int p = i - period + 1; p <= i; p++)
                {
                    stdev += Math.Pow(Asset.OHLC.Close(p) - currentSum, 2);
                }
                stdev = Math.Sqrt(stdev / period);

                // All five lists are appended together, so index k in each one refers to bar
                // period - 1 + k.
                stddev.Add(stdev);
                X.Add(Asset.OHLC.Time(i));
                sma.Add(currentSum);
                high.Add(currentSum + stdev * deviations);
                low.Add(currentSum - stdev * deviations);
            }
        }
    }
}
