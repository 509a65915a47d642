/*
 * Computes the Accumulation Distribution Line for the asset. Each bar's close position within its
 * high-low range is weighted by volume and added to a running total. The constructor wires the X
 * and Y lists to one filled line, drawn in its own pane and centred on zero.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ChartSellaVik.Data.IndicatorInfo;
using ChartSellaVik.Data;
using ChartSellaVik.Viz;
using Line = ChartSellaVik.Data.IndicatorInfo.Line;

namespace ChartSellaVik.Data.Indicator
{
    public class ADL : Indicator
    {
        public List<DateTime> X;
        public List<double> Y;
        
        public ADL()
        {
            Info = new IndInfo(0, 1);
            Info.ShortName = "ADL";
            Info.FullName = "Accumulation Distribution Line";
            Info.Overlay = false;

            Info.RequireVolume = true;

            Info.LineComponent[0] = new Line()
            {
                Source = new LineSource<ADL, DateTime, double>(this)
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
            for (int i = 0; i < Asset.OHLC.Count; i++)
            {
                // The multiplier ((C-L)-(H-C))/(H-L) runs from -1 at the low to 1 at the high. For
                // high 10, low 8 and close 9.5 it is (1.5-0.5)/2 = 0.5, and with volume 1000 this
                // bar adds 500.
                double toAdd = (Close(i)-(Low(i))-(High(i)-Close(i)))/(High(i)-Low(i));
                // A flat bar with high, low and close all equal gives 0/0, and that NaN counts as
                // no flow.
                if (double.IsNaN(toAdd)) toAdd = 0;
                toAdd *= Volume(i);

                if (i == 0) Y.Add(toAdd);
                else Y.Add(Y.Last() + toAdd);

                X.Add(Time(i));
            }
        }
    }
}
