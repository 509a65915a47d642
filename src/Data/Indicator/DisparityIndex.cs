/*
 * Computes the Disparity Index: the percent by which each close lies above or below its simple
 * moving average. It is drawn in a chart of its own, around zero. Calculate loads an SMA with this
 * indicator's period and pairs each average with the close of the same bar.
 */
using System;
using System.Collections.Generic;
using ChartSellaVik.Viz;

namespace ChartSellaVik.Data.Indicator
{
    public class DisparityIndex : Indicator
    {
        public List<DateTime> X;
        public List<double> Y;

        public DisparityIndex()
        {
            Info = new IndicatorInfo.IndInfo(1, 1);
            Info.ShortName = "DI";
            Info.FullName = "Disparity Index";
            Info.Overlay = false;
            Info.NumParam[0] = new IndicatorInfo.NumParam { Name = "Period", Value = 14, Min = 1, Max = 300, Increment = 1 };

            Info.LineComponent[0] = new IndicatorInfo.Line
            {
                //tells the chart how to draw the lines given the list of points provided by calculate()
                Source = new LineSource<DisparityIndex, DateTime, double>(this)
                {
                    GetXArray = y => y.X,
                    GetXValue = y => y.ToOADate(),
                    GetYArray = y => y.Y,
                    GetYValue = y => y
                },
                doColor = true,
                Fill = true,
                OscillateAroundZero = true
            };
        }
        public override void Calculate()
        {
            X = new List<DateTime>();
            Y = new List<double>();

            SMA sma = new SMA();
            sma.Info.NumParam[0].Value = Info.NumParam[0].Value;
            sma.Load(Asset);

            // the moving average starts at the close of index period - 1
            int start = Asset.OHLC.Count - sma.Y.Count;
            // start lines up average j with bar start + j. Example: 50 bars and a period of 14
            // give 37 averages, so start is 13.
            for (int j = 0; j < sma.Y.Count; j++)
            {
                X.Add(sma.X[j]);
                // Example: a close of 110 against an average of 100 gives 100 × 10 / 100 = 10.
                Y.Add(100 * (Close(start + j) - sma.Y[j]) / sma.Y[j]);
            }
        }
    }
}
