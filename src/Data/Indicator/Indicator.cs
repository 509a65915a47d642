/*
 * Base for chart indicators: Load attaches an asset and then calls Calculate, which derived
 * classes override to fill their own output lists. The protected helpers forward bar lookups to
 * Asset.OHLC, so Asset must be set before Calculate runs.
 */
using System;
using System.Xml.Serialization;
using ChartSellaVik.Viz;

namespace ChartSellaVik.Data.Indicator
{
    public abstract class Indicator
    {
        public Asset Asset { get; set; }

        public IndicatorInfo.IndInfo Info;

        protected OHLC OHLC { get { return Asset.OHLC; } }

        #region Processing

        public virtual void Load(Asset _asset)
        {
            // Throws when the indicator needs volume and the asset's volume data fails the sanity
            // check. In that case Asset stays unchanged and nothing is computed.
            if (Info.RequireVolume && !_asset.OHLC.VolumnSanityCheck()) throw new Exception(Messages.NoVolume(_asset));
            
            Asset = _asset;
            Calculate();
        }

        /// <summary>
        /// Does nothing here; derived indicators replace it with their own computation.
        /// </summary>
        public virtual void Calculate()
        {
        }

        #endregion //Processing

        #region Helper

        protected Double Close(int index)
        {
            return Asset.OHLC.Close(index);
        }

        protected Double Open(int index)
        {
            return Asset.OHLC.Open(index);
        }

        protected Double High(int index)
        {
            return Asset.OHLC.High(index);
        }

        protected Double Low(int index)
        {
            return Asset.OHLC.Low(index);
        }

        protected DateTime Time(int index)
        {
            return Asset.OHLC.Time(index);
        }

        protected Double Volume(int index)
        {
            return Asset.OHLC.Volumn(index);
        }

        #endregion //helper
    }
}
