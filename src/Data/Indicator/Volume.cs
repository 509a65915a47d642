/*
 * Plots an asset's traded volume as bars in a separate pane, reading values directly from its OHLC
 * series, so Calculate computes nothing.
 */
using System;

namespace ChartSellaVik.Data.Indicator
{
    [Serializable]
    public class Volume : Indicator
    {
        public Volume()
        {
            Info = new IndicatorInfo.IndInfo(0, 1);

            Info.ShortName = "Volume";
            Info.FullName = "Volume";
            Info.Overlay = false;
            Info.doThickness = false;
            Info.RequireVolume = true;
            // X values become OLE Automation dates from the vTime array, and y values are the
            // vVolume entries unchanged.
            Info.LineComponent[0] = new IndicatorInfo.Line() { Source = new Viz.LineSource<Volume,DateTime,double>(this) {GetXArray = y => y.Asset.OHLC.vTime, GetXValue = y => y.ToOADate(), GetYArray = y => y.Asset.OHLC.vVolume, GetYValue = y => y }, doColor=true, Fill=false, Type = IndicatorInfo.LineType.Bar, Color = "Volume"  };
        }

        public override void Calculate()
        {
        }
    }
}
