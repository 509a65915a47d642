/*
 * Computes an envelope around a simple moving average of closing prices: a middle line plus bands
 * a fixed percentage above and below it. The constructor registers the period and width
 * parameters, three lines reading high, low and sma against X, and a shaded area between the
 * bands. Calculate rebuilds all four lists from Asset.OHLC. The line lambdas read the fields when
 * called, so each Calculate replaces what the chart shows.
 */
using System;
using System.Collections.Generic;
using ChartSellaVik.Viz;
using System.Linq;

namespace ChartSellaVik.Data.Indicator
{
    public class SMAEnvelope : Indicator
    {
        public List<DateTime> X;
        public List<double> sma;
        public List<double> high;
        public List<double> low;

        public SMAEnvelope()
        {
            Info = new IndicatorInfo.IndInfo(2, 3);
            Info.ShortName = "SMA Envelope";
            Info.FullName = "SMA Envelope";
            Info.Overlay = true;
            Info.NumParam[0] = new IndicatorInfo.NumParam { Name = "SMA Period", Value = 10, Min = 1, Max = 300, Increment = 1 };
            Info.NumParam[1] = new IndicatorInfo.NumParam { Name = "% Width", Value = 1, Min = 0.1, Max = 100, Increment = 0.1 };

            // Marks the middle SMA line, LineComponent[2], as the main line. The bands refer to it
            // through ColorBindIndex = 2.
            Info.MainLineIndex = 2;

            Info.LineComponent[0] = new IndicatorInfo.Line
            {
                //tells the chart how to draw the lines given the list of points provided by calculate()
                Source = new LineSource<SMAEnvelope, DateTime, double>(this)
                {
                    GetXArray = y => y.X,
                    GetXValue = y => y.ToOADate(),
                    GetYArray = y => y.high,
                    GetYValue = y => y
                },
                doColor = false,
                Fill = false,
                ColorBindIndex = 2,
                Name = "High Band",
                Color = "Color1"
            };

            Info.LineComponent[1] = new IndicatorInfo.Line
            {
                //tells the chart how to draw the lines given the list of points provided by calculate()
                Source = new LineSource<SMAEnvelope, DateTime, double>(this)
                {
                    GetXArray = y => y.X,
                    GetXValue = y => y.ToOADate(),
                    GetYArray = y => y.low,
                    GetYValue = y => y
                },
                doColor = false,
                ColorBindIndex = 2,
                Fill = false,
                Name = "Low Band",
                Color = "Color1"
            };

            Info.LineComponent[2] = new IndicatorInfo.Line
            {
                //tells the chart how to draw the lines given the list of points provided by calculate()
                Source = new LineSource<SMAEnvelope, DateTime, double>(this)
                {
                    GetXArray = y => y.X,
                    GetXValue = y => y.ToOADate(),
                    GetYArray = y => y.sma,
                    GetYValue = y => y
                },
                doColor = true,
                Fill = false,
                Name = "SMA",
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

            int period = (int)Info.NumParam[0].Value;
            // Converts the percentage to a fraction. A width of 1 gives 0.01, so an average of 200
            // yields bands at 202 and 198.
            double widthP = Info.NumParam[1].Value / 100;

            // With fewer bars than the period no window fits, and all lists stay empty.
            if (Asset.OHLC.Count < period)
                return;

            // A period of 1 makes the average the close itself, so the bands are just the close
            // scaled up and down.
            if (period == 1)
            {
                for (int i = 0; i < Asset.OHLC.Count; i++)
                {
                    X.Add(Asset.OHLC.Time(i));
                    sma.Add(Asset.OHLC.Close(i));
                    high.Add(sma.Last() * (1 + widthP));
                    low.Add(sma.Last() * (1 - widthP));
                }
                return;
            }
            double _sum = double.NaN;
            for (int i = period - 1; i < Asset.OHLC.Count; i++)
            {
                // NaN signals the first window, which is summed in full. Later windows are updated
                // from the previous mean.
                if (double.IsNaN(_sum))
                {
                    _sum = 0;
                    for (int p = 0; p < period; p++)
                        _sum += Asset.OHLC.Close(i - p);
                }
                else //try to improve the computation by incrementally recomputing insted of going through all the time
                {
                    // _sum holds the previous mean, so multiplying by period restores the window
                    // sum before the oldest close is dropped and the newest added.
                    _sum = _sum * period - Asset.OHLC.Close(i - period); // remove xt-10  part2
                    _sum += Asset.OHLC.Close(i); // add xt  part1
                }
                // _sum is the mean from here until the next iteration turns it back into a sum.
                _sum = _sum / period;
                X.Add(Asset.OHLC.Time(i));
                sma.Add(_sum);
                // The bands are proportional to the mean, so their gap grows with the price level
                // rather than with how much the closes vary.
                high.Add(sma.Last() * (1 + widthP));
                low.Add(sma.Last() * (1 - widthP));
            }
        }
    }
}
