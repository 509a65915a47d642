/*
 * Computes a Force Index: each bar's close-to-close change is multiplied by its volume and then
 * smoothed by an exponential moving average whose period is the single numeric parameter.
 * Calculate rebuilds X and Y, which the one filled line component reads when drawn.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ChartSellaVik.Data.Indicator
{
    public class Force : Indicator
    {
        public List<DateTime> X;
        public List<double> Y;

        public Force() 
        {
            Info = new IndicatorInfo.IndInfo(1, 1);

            Info.ShortName = "Force";
            Info.FullName = "Force Index";
            Info.Overlay = false;
            // Every value uses volume.
            Info.RequireVolume = true;

            Info.NumParam[0] = new IndicatorInfo.NumParam()
            {
                Name = "Period",
                Value = 10,
                Min = 1,
                Max = 300,
                Increment = 1
            };

            Info.LineComponent[0] = new IndicatorInfo.Line()
            {
                Source = new Viz.LineSource<Force, DateTime, double>(this)
                {
                    GetXArray = (Y) => Y.X,
                    GetXValue = (y) => y.ToOADate(),
                    GetYArray = (Y) => Y.Y,
                    GetYValue = (y) => y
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

            // The period is truncated to an int; e.g. 10 gives a smoothing weight of 2 / 11, about
            // 0.18.
            int Length = (int)Info.NumParam[0].Value;

            for (int i = 1; i < Asset.OHLC.Count; i++)
            {
                double PV = (Close(i) - Close(i - 1)) * Volume(i);

                // The first raw value seeds the average, and afterwards Y moves toward each new
                // value by that weight; e.g. previous 100, new 210 and period 10 give 100 + 110 *
                // 2/11 = 120.
                if (i == 1)
                    Y.Add(PV);
                else
                    Y.Add(((PV - Y.Last()) * (2d / (Length + 1d))) + Y.Last());

                X.Add(Time(i));
            }
        }
    }
}
