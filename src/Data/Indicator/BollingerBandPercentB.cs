/*
 * Computes Bollinger Band %B, which places each close between its lower and upper band, and draws
 * it in a chart of its own. Calculate loads a BollingerBands indicator with this indicator's
 * period and deviations. It then maps each band point to (close − low) / (high − low).
 */
using System;
using System.Collections.Generic;
using ChartSellaVik.Viz;

namespace ChartSellaVik.Data.Indicator
{
    public class BollingerBandPercentB : Indicator
    {
        public List<DateTime> X;
        public List<double> Y;

        public BollingerBandPercentB()
        {
            // Two numeric parameters and one drawn line.
            Info = new IndicatorInfo.IndInfo(2, 1);
            Info.ShortName = "%B";
            Info.FullName = "Bollinger Band %B";
            Info.Overlay = false;
            Info.NumParam[0] = new IndicatorInfo.NumParam { Name = "Period", Value = 20, Min = 2, Max = 300, Increment = 1 };
            Info.NumParam[1] = new IndicatorInfo.NumParam { Name = "Deviations", Value = 2, Min = 1, Max = 5, Increment = 0.1 };

            Info.LineComponent[0] = new IndicatorInfo.Line
            {
                //tells the chart how to draw the lines given the list of points provided by calculate()
                Source = new LineSource<BollingerBandPercentB, DateTime, double>(this)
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

            BollingerBands bb = new BollingerBands();
            bb.Info.NumParam[0].Value = Info.NumParam[0].Value;
            bb.Info.NumParam[1].Value = Info.NumParam[1].Value;
            bb.Load(Asset);

            // the bands start at the close of index period - 1
            int start = Asset.OHLC.Count - bb.X.Count;
            // Example: 100 closes with a 20-bar period give 81 band points. So start is 19, and
            // band point j pairs with close 19 + j.
            for (int j = 0; j < bb.X.Count; j++)
            {
                X.Add(bb.X[j]);
                // Flat bands would divide by zero, so such a point is set to the middle, 0.5. For
                // bands from 100 to 110, a close of 105 gives 0.5 and a close of 112 gives 1.2.
                Y.Add(bb.high[j] == bb.low[j] ? 0.5 : (Close(start + j) - bb.low[j]) / (bb.high[j] - bb.low[j]));
            }
        }
    }
}
