/*
 * Computes an exponential moving average of closing prices as parallel time and value lists, which
 * the line component reads for drawing. Calculate rebuilds both lists from Asset.OHLC on each
 * call. It seeds the average with the first close, then blends each new close into the previous
 * average using the Period parameter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ChartSellaVik.Viz;

namespace ChartSellaVik.Data.Indicator
{
    public class EMA : Indicator
    {
        public List<DateTime> X;
        public List<Double> Y;


        #region Load

        /// <summary>
        /// Declares one numeric parameter and one line; the line's source lambdas read X and Y and
        /// turn times into OLE automation dates for the x-axis.
        /// </summary>
        public EMA()
        {
            Info = new IndicatorInfo.IndInfo(1, 1);

            Info.ShortName = "EMA";
            Info.FullName = "Exponential Moving Average";
            Info.Overlay = true;

            // NumParams
            Info.NumParam[0] = new IndicatorInfo.NumParam() { Name = "Period", Value = 10, Min = 1, Max = 300, Increment = 1 };

            // Line Components
            Info.LineComponent[0] = new IndicatorInfo.Line()
            {
                Source = new LineSource<EMA, DateTime, Double>(this)
                {
                    GetXArray = (EMA y) => { return y.X; },
                    GetXValue = (DateTime y) => { return y.ToOADate(); },
                    GetYArray = (EMA y) => { return y.Y; },
                    GetYValue = (Double y) => { return y; }
                },
                doColor = true,
                Fill = true
            };
        }

        #endregion


        public override void Calculate()
        {
            X = new System.Collections.Generic.List<DateTime>();
            Y = new System.Collections.Generic.List<Double>();

            int Period = (int)Info.NumParam[0].Value;

            // With Period 1 the smoothing factor 2/(1+1) is 1, so the output equals the closes;
            // this branch copies them directly.
            if (Period == 1)
            {
                for (int i = 0; i < Asset.OHLC.Count; i++)
                {
                    X.Add(Time(i));
                    Y.Add(Close(i));
                }
                return;
            }


            Y.Add(Close(0));
            X.Add(Time(0));

            for (int i = 1; i < Asset.OHLC.Count; i++)
            {
                // The smoothing factor is 2/(Period+1). For Period 10 it is about 0.1818, so a
                // previous average of 100 and a close of 111 give 100 + 11 × 0.1818 = 102.
                double PreviousEMA = Y.Last();
                double EMA = (Close(i) - PreviousEMA) * (2.0 / (Period + 1.0)) + PreviousEMA;

                X.Add(Time(i));
                Y.Add(EMA);
            }
        }
    }
}
