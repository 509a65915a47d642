/*
 * Builds Heikin-Ashi candles from the asset's raw OHLC bars and shows them as a candle series in a
 * separate pane. The constructor registers no numeric parameters and no lines, only a candle
 * source that reads the five public x-lists. Calculate replaces those lists on each call and keeps
 * them index-aligned, with one entry per raw bar from bar 1 on.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace ChartSellaVik.Data.Indicator
{
    public class HeikinAshi:Indicator
    {
        public List<double> xClose = new List<double>(), xOpen = new List<double>(), xHigh = new List<double>(), xLow = new List<double>();
        public List<DateTime> xTime = new List<DateTime>();
        public HeikinAshi()
            :base()
        {
            Info = new IndicatorInfo.IndInfo(0, 0);
            Info.ShortName = "HA";
            Info.FullName = "Heikin-Ashi";
            Info.Overlay = false;
            
            
            Info.doThickness = false;
            Info.CandleComponent = new IndicatorInfo.Candle
            {
                Source = new Viz.OHLCSource<HeikinAshi, DateTime, double, double, double, double>(this)
                {
                    GetXArray = y => y.xTime,
                    GetXValue = y => y.ToOADate(),

                    GetCloseArray = y => y.xClose,
                    GetCloseValue = y => y,

                    GetOpenArray = y => y.xOpen,
                    GetOpenValue = y => y,

                    GetHighArray = y => y.xHigh,
                    GetHighValue = y => y,

                    GetLowArray = y => y.xLow,
                    GetLowValue = y => y,
                },
                UpColor = "UpCandleColor",
                DownColor = "DownCandleColor",
                ShowAsLine = false,
                ModifyShowAsLine = false,
                doColor = true
            };

        }



        public override void Calculate()
        {
                xClose = new List<double>(); xOpen = new List<double>(); xHigh = new List<double>(); xLow = new List<double>();
                xTime = new List<DateTime>();
                for(int i = 1; i < Asset.OHLC.Count; i++)
                {
                    xClose.Add((Asset.OHLC.Close(i) + Asset.OHLC.High(i) + Asset.OHLC.Low(i) + Asset.OHLC.Open(i))/4);
                    // Open is computed after this bar's close was added, so xClose[Count-2] is the
                    // previous candle's close while xOpen.Last() is still the previous open. The
                    // first candle has no earlier candle and uses the midpoint of raw bar 0's open
                    // and close. Example: bar 0 with O=10, C=12 and bar 1 with O=12, H=15, L=11,
                    // C=14 give close 13, open 11, high 15 and low 11.
                    xOpen.Add(xOpen.Count == 0 ? (Asset.OHLC.Open(i-1)+Asset.OHLC.Close(i-1))/2 : (xOpen.Last()+xClose[xClose.Count-2])/2);
                    xHigh.Add(Math.Max(Asset.OHLC.High(i), Math.Max(xOpen.Last(), xClose.Last())));
                    xLow.Add(Math.Min(Asset.OHLC.Low(i), Math.Min(xOpen.Last(), xClose.Last())));
                    xTime.Add(Asset.OHLC.Time(i));
                }
        }
    }
}
