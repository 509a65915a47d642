/*
 * Computes momentum, each bar's close minus the close Period bars earlier, keyed by that bar's
 * time. The constructor declares the Period parameter and a filled, zero-centred line that reads X
 * and Y, and Calculate rebuilds both lists from the asset's prices.
 */
using System;
using System.Collections.Generic;
using ChartSellaVik.Viz;

namespace ChartSellaVik.Data.Indicator
{
    public class Momentum : Indicator
    {
        public List<DateTime> X;
        public List<double> Y;

        public Momentum()
        {
            Info = new IndicatorInfo.IndInfo(1, 1);
            Info.ShortName = "Momentum";
            Info.FullName = "Momentum";

            Info.Overlay = false;

            Info.NumParam[0] = new IndicatorInfo.NumParam()
            {
                Name = "Period",
                Value = 10,
                Min = 1,
                Max = 300,
                Increment=1
            };

            Info.LineComponent[0] = new IndicatorInfo.Line()
            {
                Source = new LineSource<Momentum, DateTime, double>(this)
                {
                    GetXArray = y => y.X,
                    GetXValue = y => y.ToOADate(),
                    GetYArray = y => y.Y,
                    GetYValue = y => y,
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
            var Period = (int)Info.NumParam[0].Value;
            // Starting at Period keeps t - Period from going negative. With Period 10 and 25 bars,
            // t runs 10 to 24 and gives 15 points. With 10 bars or fewer, both lists stay empty.
            for (int t = Period; t < Asset.OHLC.Count; t++)
            {
                X.Add(Time(t));
                Y.Add(Close(t) - Close(t - Period));
            }
        }
    }
}
