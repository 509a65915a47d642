/*
 * Computes on-balance volume from an asset's bars and shows it as one line in its own pane.
 * Calculate walks the closes in order: it adds the bar's volume on an up close, subtracts it on a
 * down close and carries the total on an unchanged close. The constructor's line source reads the
 * X and Y lists that Calculate builds, so Calculate must run before the line is drawn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ChartSellaVik.Data.IndicatorInfo;
using ChartSellaVik.Viz;
using Line = ChartSellaVik.Data.IndicatorInfo.Line;
namespace ChartSellaVik.Data.Indicator
{
    public class OBV : Indicator
    {
        public List<DateTime> X;
        public List<double> Y;

        public OBV()
            : base()
        {
            Info = new IndInfo(0, 1);
            Info.ShortName = "OBV";
            Info.FullName = "On Balance Volume";
            Info.Overlay = false;
            Info.RequireVolume = true;
            Info.LineComponent[0] = new Line() { Source = 
                new LineSource<OBV, DateTime, double>(this) 
                { 
                    GetXArray = y => y.X, 
                    GetXValue = y => y.ToOADate(), 
                    GetYArray = y => y.Y, 
                    GetYValue = y => y }, 
                doColor = true, 
                Fill = true,
                OscillateAroundZero = true
            };
        }
        public override void Calculate()
        {
            X = new List<DateTime>();
            Y = new List<double>();
            // The seed gives the first bar a previous total for Y.Last(). It is removed at the
            // end, so Y and X each hold one entry fewer than the bar count. Example: closes 10,
            // 11, 11, 9 with volumes 100, 50, 30 on the last three bars give 100, 100, 70.
            Y.Add(0.0);
            for (int i = 1; i < Asset.OHLC.Count; i++)
            {
                if (Close(i) > Close(i - 1))
                {
                    Y.Add(Y.Last() + Volume(i));
                }
                else if (Close(i) < Close(i - 1))
                {
                    Y.Add(Y.Last() - Volume(i));
                }
                else
                {
                    Y.Add(Y.Last());
                }
                X.Add(Time(i));
            }
            Y.RemoveAt(0);
        }
    }
}
