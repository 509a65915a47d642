/*
 * Computes two rolling sums over the asset's OHLC bars, buying pressure and selling pressure, and
 * shows them as two lines in a separate pane. The constructor sets up one Period parameter and two
 * line sources that read the X, Buy and Sell lists through getters, so the lines have data only
 * after Calculate has run. Calculate rebuilds all three lists on each call and keeps them
 * index-aligned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace ChartSellaVik.Data.Indicator
{
    public class BuySellPressure:Indicator
    {
        /// <summary>
        /// Time of the last bar in each window; entry k here pairs with Buy[k] and Sell[k].
        /// </summary>
        List<DateTime> X;
        List<double> Buy;
        List<double> Sell;
        public BuySellPressure()
            : base()
        {
            Info = new IndicatorInfo.IndInfo(1, 2);
            Info.ShortName = "BSP";
            Info.FullName = "Buy and Sell Pressure";
            Info.Overlay = false;

            Info.NumParam[0] = new IndicatorInfo.NumParam() { Name = "Period", Value = 10, Min = 1, Max = 300, Increment = 1 };


            Info.MainLineIndex = 0;
            Info.LineComponent[0] = new IndicatorInfo.Line
            {
                Source = new Viz.LineSource<BuySellPressure, DateTime, double>(this)
                {
                    GetXArray = y => y.X,
                    GetXValue = y => y.ToOADate(),

                    GetYArray = y => y.Buy,
                    GetYValue = y => y,
                },
                doColor = true,
                Fill = false,
                Name = "Buying Pressure",
                Color = "Green",
            };

            Info.LineComponent[1] = new IndicatorInfo.Line
            {
                Source = new Viz.LineSource<BuySellPressure, DateTime, double>(this)
                {
                    GetXArray = y => y.X,
                    GetXValue = y => y.ToOADate(),

                    GetYArray = y => y.Sell,
                    GetYValue = y => y,
                },
                
                doColor = true,
                Fill = false,
                Name = "Selling Pressure",
                Color = "Red",
            };
        }



        public override void Calculate()
        {
            X = new List<DateTime>();
            Buy = new List<double>();
            Sell = new List<double>();
            // Output starts at bar per, not per-1, because each window bar i reads Close(i - 1),
            // so the first window begins at bar 1. With Period 10 and 100 bars, j runs 10..99 and
            // gives 90 points stamped Time(10)..Time(99).
            int per = (int)Info.NumParam[0].Value;
            for (int j = per; j < this.Asset.OHLC.Count; j++)
            {

                double buy = 0; double sell = 0;
                for (int i = j - per + 1; i <= j; i++)
                {
                    // The buying range is the distance from the high down to the open or to the
                    // previous close, whichever is larger, so a gap down widens it. The selling
                    // range mirrors this from the low, and each is weighted by that bar's volume.
                    double buyRange = Math.Max(High(i) - Open(i), High(i) - Close(i - 1));
                    double sellRange = Math.Max(Open(i) - Low(i), Close(i - 1) - Low(i));
                    buy += Volume(i) * buyRange;
                    sell += Volume(i) * sellRange;
                }

                Buy.Add(buy);
                Sell.Add(sell);
                X.Add(Time(j));
            }
        }
    }
}
