/*
 * Computes a price channel over a rolling window of bars: for each bar it records the highest
 * high, the lowest low and their midpoint. The constructor registers one Period parameter and
 * three chart lines whose sources read the X, high, low and center lists through lambdas on the
 * instance. Because Calculate replaces those lists with new ones, the lines pick up the fresh data
 * the next time they are read. The two band lines are also tied together as the upper and lower
 * edges of a filled area.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ChartSellaVik.Data.IndicatorInfo;
using ChartSellaVik.Viz;
using AreaSingleColor = ChartSellaVik.Data.IndicatorInfo.AreaSingleColor;
using Line = ChartSellaVik.Data.IndicatorInfo.Line;
namespace ChartSellaVik.Data.Indicator
{
    public class PriceChannel : Indicator
    {
    

        /// <summary>
        /// Times of the output bars. Index k in X, center, high and low all describe the same bar,
        /// and the lists start at bar Period-1 of the asset.
        /// </summary>
        public List<DateTime> X;
        public List<double> center;
        public List<double> high;
        public List<double> low;

        #region Constructor
        public PriceChannel()
        {
            Info = new IndicatorInfo.IndInfo(1, 3);
            Info.ShortName = "PC";
            Info.FullName = "Price Channel";
            Info.Overlay = true;
            Info.NumParam[0] = new NumParam() { Name = "Period", Value = 10, Min = 1, Max = 300, Increment = 1 };

            // Index 2 is the center line set below; the two band lines also carry ColorBindIndex
            // 2, which points at that same entry.
            Info.MainLineIndex = 2;
            Info.LineComponent[0] = new Line() { Source = new LineSource<PriceChannel, DateTime, double>(this) { GetXArray = y => y.X, GetXValue = y => y.ToOADate(), GetYArray = y => y.high, GetYValue = y => y }, doColor = false, Fill = false, ColorBindIndex = 2, Name = "PC High Band", Color = "Color1" };
            Info.LineComponent[1] = new Line() { Source = new LineSource<PriceChannel, DateTime, double>(this) { GetXArray = y => y.X, GetXValue = y => y.ToOADate(), GetYArray = y => y.low, GetYValue = y => y }, doColor = false, ColorBindIndex=2, Fill = false, Name = "PC Low Band", Color = "Color1" };
            Info.LineComponent[2] = new Line() { Source = new LineSource<PriceChannel, DateTime, double>(this) { GetXArray = y => y.X, GetXValue = y => y.ToOADate(), GetYArray = y => y.center, GetYValue = y => y }, doColor = true, Fill = false, Name = "PC", Color = "Color1" };
            Info.AreaSingleColorComponent = new AreaSingleColor[1];
            // HighIndex 0 and LowIndex 1 refer to the high and low band entries of LineComponent
            // by position, so reordering those entries changes which lines bound the area.
            Info.AreaSingleColorComponent[0] = new AreaSingleColor() {HighIndex=0, LowIndex=1};   

        }
        #endregion Constructor

    

 #region Calculate
        
 public override void Calculate()
        {
         X = new List<DateTime>();
         center = new List<double>();
         high = new List<double>();
         low = new List<double>();
            int Period = (int)Info.NumParam[0].Value;
            // Starts at Period-1 so every window holds exactly Period bars; with fewer bars than
            // Period nothing is added. Example: Period 3 with highs 10, 12, 11 and lows 8, 9, 7
            // gives high 12, low 7 and center 9.5.
            for (int i = Period - 1; i < this.Asset.OHLC.Count; i++)
            {
                double max = double.MinValue;
                double min = double.MaxValue;
                for (int j = i - Period + 1; j <= i; j++)
                {
                    max = Math.Max(max, High(j));
                    min = Math.Min(min, Low(j));
                }

                this.X.Add(this.Asset.OHLC.Time(i));
                center.Add((max + min) / 2);
                high.Add(max);
                low.Add(min);
            }
        }
        #endregion Calculate
 
    }
}
