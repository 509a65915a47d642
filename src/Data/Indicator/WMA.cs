/*
 * Computes a linearly weighted moving average of closes, drawn on the price chart. For each bar
 * from period − 1 on, the newest close gets weight period, the one before it period − 1, and so on
 * down to 1. The weighted sum is then divided by the total weight.
 */
using System;
using System.Collections.Generic;
using ChartSellaVik.Viz;

namespace ChartSellaVik.Data.Indicator
{
    public class WMA : Indicator
    {
        public List<DateTime> X;
        public List<double> Y;

        public WMA()
        {
            Info = new IndicatorInfo.IndInfo(1, 1);
            Info.ShortName = "WMA";
            Info.FullName = "Weighted Moving Average";
            Info.Overlay = true;
            Info.NumParam[0] = new IndicatorInfo.NumParam { Name = "Period", Value = 10, Min = 1, Max = 300, Increment = 1 };

            Info.LineComponent[0] = new IndicatorInfo.Line
            {
                //tells the chart how to draw the lines given the list of points provided by calculate()
                Source = new LineSource<WMA, DateTime, double>(this)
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
            // Total weight is 1 + 2 + … + period. Example: period 3 gives 6, and closes 10, 11, 12
            // (oldest first) give (12×3 + 11×2 + 10×1) / 6 = 68 / 6 ≈ 11.33.
            double weights = period * (period + 1) / 2.0;

            // The first point needs period closes, so with fewer bars than period both lists stay
            // empty.
            for (int i = period - 1; i < Asset.OHLC.Count; i++)
            {
                double weightedSum = 0;
                for (int p = 0; p < period; p++)
                    weightedSum += (period - p) * Asset.OHLC.Close(i - p); // the newest close weighs most

                X.Add(Time(i));
                Y.Add(weightedSum / weights);
            }
        }
    }
}
