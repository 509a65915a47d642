/*
 * Presents the asset's own open, high, low and close series as overlaid candles. The candle source
 * reads the arrays straight from Asset.OHLC each time it draws, so nothing is precomputed and
 * Calculate returns at once.
 */
using System;

namespace ChartSellaVik.Data.Indicator
{
    public class Prices : Indicator
    {         
        public Prices()
        {
            Info = new IndicatorInfo.IndInfo();

            Info.ShortName = "Prices";
            Info.FullName = "Prices";
            Info.Overlay = true;
			Info.doThickness = false;
            // Times become OLE Automation dates for the X axis, and the four price arrays are
            // passed through unchanged.
            Info.CandleComponent = new IndicatorInfo.Candle()
            {
                Source = new Viz.OHLCSource<Prices, DateTime, double, double, double, double>(this)
                {
                    GetXArray = (Y) => Y.Asset.OHLC.vTime,
                    GetXValue = (y) => y.ToOADate(),
                    GetCloseArray = (Y) => Y.Asset.OHLC.vClose,
                    GetCloseValue = (y) => y,
                    GetOpenArray = (Y) => Y.Asset.OHLC.vOpen,
                    GetOpenValue = (y) => y,
                    GetHighArray = (Y) => Y.Asset.OHLC.vHigh,
                    GetHighValue = (y) => y,
                    GetLowArray = (Y) => Y.Asset.OHLC.vLow,
                    GetLowValue = (y) => y
                },
                UpColor = "UpCandleColor",
                DownColor = "DownCandleColor",
                ShowAsLine = false,
                ModifyShowAsLine = false,
				doColor = true
            };
        }

        /// <summary>
        /// Kept empty because the candle source reads Asset.OHLC directly.
        /// </summary>
        public override void Calculate()
        {
            return;
        }
    }
}
