/*
 * Adapts any parent object to IAreaSource. Delegates supplied by the caller select sequences of x,
 * high and low values from DataSource and turn each element into a double. Every call re-runs the
 * selector and uses ElementAt, so reading index i of a plain enumerable walks i elements. Count
 * comes from the x sequence alone, so the high and low sequences must be at least as long.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ChartSellaVik.Data;

namespace ChartSellaVik.Viz
{
    public class AreaSource<Parent, XType, HighType, LowType> : IAreaSource
    {
        #region properties

        public Parent DataSource { get; set; }
        public Func<Parent, IEnumerable<XType>> GetXArray { get; set; }
        public Func<XType, double> GetXValue { get; set; }
        public Func<Parent, IEnumerable<HighType>> GetHighArray { get; set; }
        public Func<HighType, double> GetHighValue { get; set; }
        public Func<Parent, IEnumerable<LowType>> GetLowArray { get; set; }
        public Func<LowType, double> GetLowValue { get; set; }

        #endregion

        #region constructors

        public AreaSource(Parent _DataSource)
        {
            DataSource = _DataSource;
        }

        #endregion

        #region IAreaSource methods
            
        public int Count()
        {
            return GetXArray(DataSource).Count();
        }

        public double X(int index)
        {
            double ret = GetXValue((GetXArray(DataSource).ElementAt(index)));
            if (typeof(XType) == typeof(DateTime))
            {
                return HideWeekend.Compress(ret);
            }
            return ret;
        }

        public double High(int index)
        {
            return GetHighValue(GetHighArray(DataSource).ElementAt(index));
        }

        public double Low(int index)
        {
            return GetLowValue(GetLowArray(DataSource).ElementAt(index));
        }

        public AreaPoint GetPointAt(int index)
        {
             // Ignores the delegates and casts DataSource itself, so Parent must implement
             // IEnumerable<AreaPoint> or an InvalidCastException is thrown.
             return ((IEnumerable<AreaPoint>)DataSource).ElementAt(index);
        }

        #endregion
    }
}
