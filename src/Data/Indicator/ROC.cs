/*
 * Computes rate of change: for each bar from the Period-th on, the percentage change of the close
 * against the close Period bars earlier, drawn as a filled line around zero and not overlaid on
 * price.
 */
using ChartSellaVik.Viz;
using System;
using System.Collections.Generic;

namespace ChartSellaVik.Data.Indicator
{
    public class ROC : Indicator
    {
        public List<DateTime> X;
        public List<double> Y;

        public ROC()
        {
            Info = new IndicatorInfo.IndInfo(1, 1);
            Info.ShortName = "ROC";
            Info.FullName = "Rate of Change";
            Info.Overlay = false;
            Info.NumParam[0] = new IndicatorInfo.NumParam() { Name = "Period", Value = 10, Min = 1, Max = 300, Increment = 1 };
            // The line source feeds X to the chart as OLE Automation dates and Y values unchanged.
            Info.LineComponent[0] = new IndicatorInfo.Line() { Source = new LineSource<ROC, DateTime, double>(this) { GetXArray = (y) => { return y.X; }, GetXValue = (y) => { return y.ToOADate(); }, GetYArray = (y) => { return y.Y; }, GetYValue = (y) => { return y; }, }, doColor = true, Fill = true, OscillateAroundZero = true };
        }

        public override void Calculate()
        {
            X = new List<DateTime>();
            Y = new List<double>();

            int p = (int)Info.NumParam[0].Value;
            // The first p bars have no earlier close and get no point, so X and Y hold Count − p
            // entries; with p = 10, a close of 110 against 100 gives 10.
            for (int x = p; x < Asset.OHLC.Count; x++)
            {
                X.Add(Time(x));
                Y.Add(( (Close(x) - Close(x - p) ) / Close(x - p) )*100);
            }
        }
    }
}
