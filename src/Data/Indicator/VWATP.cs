/*
 * Computes a rolling volume-weighted average of the typical price, (high + low + close) / 3, over
 * the last Period bars and exposes it as one chart line. Calculate refills the X and Y lists that
 * the line's source reads. It leaves them empty when there are fewer bars than Period or when the
 * asset's volume check fails.
 */
using ChartSellaVik.Data.IndicatorInfo;
using ChartSellaVik.Viz;
using Line = ChartSellaVik.Data.IndicatorInfo.Line;
using System;
using System.Collections.Generic;
using System.Linq;

namespace ChartSellaVik.Data.Indicator
{
    public class VWATP : Indicator
    {       

        public List<DateTime> X;
        public List<double> Y;

        #region Constructor
        public VWATP()
        {
            Info = new IndicatorInfo.IndInfo(1, 1);
            Info.ShortName = "VWATP";
            Info.FullName = "Volume Weighted Average Typical Price";
            Info.Overlay = true;
            Info.RequireVolume = true;
            Info.NumParam[0] = new NumParam() { Name = "Period", Value = 10, Min = 1, Max = 300, Increment = 1 };
            Info.LineComponent[0] = new Line() { Source = new LineSource<VWATP, DateTime, double>(this) { GetXArray = y => y.X, GetXValue = y => y.ToOADate(), GetYArray = y => y.Y, GetYValue = y => y }, doColor = true, Fill = true };

        }
        #endregion Constructor

        #region Calculate

        public override void Calculate()
        {
            X = new List<DateTime>();
            Y = new List<double>();
            int Period = (int)Info.NumParam[0].Value;
            if (this.Asset.OHLC.Count < Period)
                return;
            if (!Asset.OHLC.VolumnSanityCheck())
                return;

            // With Period 1, the weighted average of a single bar is its own typical price. So
            // volume is not used here, and a bar with zero volume still gets a value.
            if (Period == 1)
            {
                for (int i = 0; i < Asset.OHLC.Count; i++)
                {
                    X.Add(Time(i));
                    Y.Add((High(i) + Low(i) + Close(i)) / 3.0);
                }
            }
            else
            {
                // Example with Period 2: typical prices 10 and 13 with volumes 100 and 200 give
                // (1000 + 2600) / 300 = 12, stored at the time of the later bar.
                for (int i = Period - 1; i < Asset.OHLC.Count; i++)
                {
                    double priceVolumeSum = 0;
                    double volume_sum = 0;
                    for (int j = 0; j < Period; j++)
                    {
                        double typicalPrice = (High(i - j) + Low(i - j) + Close(i - j)) / 3.0;
                        priceVolumeSum += typicalPrice * Volume(i - j);
                        volume_sum += Volume(i - j);

                    }
                    double vwap = priceVolumeSum / volume_sum;
                    X.Add(Time(i));
                    Y.Add(vwap);
                }
            }
        }
        #endregion Calculate
    }
}
