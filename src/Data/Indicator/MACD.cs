/*
 * Computes MACD from two EMAs of the asset. The MACD line is the fast EMA minus the slow EMA, the
 * signal line is an EMA of that difference, and the histogram is the gap between the two.
 * Calculate loads the fast and slow EMAs with the first two parameters. It then walks every bar
 * once and builds all four lists together, so they share the same X times. The histogram is drawn
 * as bars, and MainLineIndex marks the MACD line as the main one.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ChartSellaVik.Viz;

namespace ChartSellaVik.Data.Indicator
{
    public class MACD : Indicator
    {
        public List<DateTime> X;
        public List<double> macd;
        public List<double> signal;
        public List<double> histogram;

        public MACD()
        {
            // Three numeric parameters and three lines: histogram, MACD and signal.
            Info = new IndicatorInfo.IndInfo(3, 3);
            Info.ShortName = "MACD";
            Info.FullName = "Moving Average Convergence-Divergence";
            Info.Overlay = false;
            Info.NumParam[0] = new IndicatorInfo.NumParam { Name = "Fast Period", Value = 12, Min = 1, Max = 300, Increment = 1 };
            Info.NumParam[1] = new IndicatorInfo.NumParam { Name = "Slow Period", Value = 26, Min = 1, Max = 300, Increment = 1 };
            Info.NumParam[2] = new IndicatorInfo.NumParam { Name = "Signal Period", Value = 9, Min = 1, Max = 300, Increment = 1 };

            // LineComponent[1], the MACD line, is the main line.
            Info.MainLineIndex = 1;

            // Component 0 draws the histogram as bars, in the colour named Volume.
            Info.LineComponent[0] = new IndicatorInfo.Line
            {
                //tells the chart how to draw the lines given the list of points provided by calculate()
                Source = new LineSource<MACD, DateTime, double>(this)
                {
                    GetXArray = y => y.X,
                    GetXValue = y => y.ToOADate(),
                    GetYArray = y => y.histogram,
                    GetYValue = y => y
                },
                doColor = true,
                Fill = false,
                OscillateAroundZero = true,
                Type = IndicatorInfo.LineType.Bar,
                Name = "Histogram",
                Color = "Volume"
            };

            Info.LineComponent[1] = new IndicatorInfo.Line
            {
                //tells the chart how to draw the lines given the list of points provided by calculate()
                Source = new LineSource<MACD, DateTime, double>(this)
                {
                    GetXArray = y => y.X,
                    GetXValue = y => y.ToOADate(),
                    GetYArray = y => y.macd,
                    GetYValue = y => y
                },
                doColor = true,
                Fill = false,
                OscillateAroundZero = true,
                Name = "MACD",
                Color = "Color1"
            };

            Info.LineComponent[2] = new IndicatorInfo.Line
            {
                //tells the chart how to draw the lines given the list of points provided by calculate()
                Source = new LineSource<MACD, DateTime, double>(this)
                {
                    GetXArray = y => y.X,
                    GetXValue = y => y.ToOADate(),
                    GetYArray = y => y.signal,
                    GetYValue = y => y
                },
                doColor = true,
                Fill = false,
                OscillateAroundZero = true,
                Name = "Signal",
                Color = "Red"
            };
        }
        public override void Calculate()
        {
            X = new List<DateTime>();
            macd = new List<double>();
            signal = new List<double>();
            histogram = new List<double>();

            EMA fast = new EMA();
            fast.Info.NumParam[0].Value = Info.NumParam[0].Value;
            fast.Load(Asset);

            EMA slow = new EMA();
            slow.Info.NumParam[0].Value = Info.NumParam[1].Value;
            slow.Load(Asset);

            // The signal period is used as a whole number. Example: 9 gives a smoothing factor of
            // 2 / (9 + 1) = 0.2.
            int signalPeriod = (int)Info.NumParam[2].Value;

            // Reads fast.Y[i] and slow.Y[i] by bar index, so each EMA must hold a value for every
            // bar of the asset. On bar 0 the signal equals the difference, so the histogram is 0.
            for (int i = 0; i < Asset.OHLC.Count; i++)
            {
                double diff = fast.Y[i] - slow.Y[i];
                // the signal line is an EMA of the MACD line, started on its first value as EMA does
                double sig = i == 0 ? diff : (diff - signal.Last()) * (2.0 / (signalPeriod + 1.0)) + signal.Last();

                X.Add(Time(i));
                macd.Add(diff);
                signal.Add(sig);
                // Example with factor 0.2: a previous signal of 1.0 and a difference of 2.0 give
                // sig = (2.0 − 1.0) × 0.2 + 1.0 = 1.2. The histogram bar is then 2.0 − 1.2 = 0.8.
                histogram.Add(diff - sig);
            }
        }
    }
}
