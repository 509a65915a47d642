/*
 * Adapts any object to the IOHLCSource interface through pairs of delegates: one picks a sequence
 * from the parent, the other turns each item into a double. Every accessor calls its selector
 * again and takes the element at the index, so changes to the parent's data show up at once. Count
 * uses the X sequence only, so the other sequences must be at least as long.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ChartSellaVik.Data;

namespace ChartSellaVik.Viz
{
    public class OHLCSource<Parent, XType, CloseType, OpenType, HighType, LowType> : IOHLCSource
    {
        public Parent DataSource { get; set; }
        public object PointerDataSource()
        {
            return DataSource;
        }

        public Func<Parent, IEnumerable<XType>> GetXArray { get; set; }
        public Func<XType, double> GetXValue { get; set; }

        public Func<Parent, IEnumerable<CloseType>> GetCloseArray { get; set; }
        public Func<CloseType, double> GetCloseValue { get; set; }

        public Func<Parent, IEnumerable<OpenType>> GetOpenArray { get; set; }
        public Func<OpenType, double> GetOpenValue { get; set; }

        public Func<Parent, IEnumerable<HighType>> GetHighArray { get; set; }
        public Func<HighType, double> GetHighValue { get; set; }

        public Func<Parent, IEnumerable<LowType>> GetLowArray { get; set; }
        public Func<LowType, double> GetLowValue { get; set; }

        public OHLCSource(Parent _DataSource)
        {
            DataSource = _DataSource;
        }

        public int Count()
        {
            return GetXArray(DataSource).Count<XType>();
        }
        /// <summary>
        /// DateTime X values also go through HideWeekend.Compress; other X types pass through
        /// unchanged.
        /// </summary>
        public double X(int index)
        {
            var val = GetXValue(GetXArray(DataSource).ElementAt(index));
            if (typeof(XType) == typeof(DateTime)) return HideWeekend.Compress(val);
            else return val;
        }
        /// <summary>
        /// Skips the compression and reads GetXValue as an OLE Automation date, so this is only
        /// meaningful when GetXValue produces one.
        /// </summary>
        public DateTime XDateTime(int index)
        {
            return DateTime.FromOADate(GetXValue(GetXArray(DataSource).ElementAt(index)));
        }

        public double Close(int index)
        {
            // ElementAt uses the indexer for IList sequences such as List, and otherwise walks the
            // sequence from its start on each call.
            return GetCloseValue(GetCloseArray(DataSource).ElementAt(index));
        }
        public double Open(int index)
        {
            return GetOpenValue(GetOpenArray(DataSource).ElementAt(index));
        }
        public double High(int index)
        {
            return GetHighValue(GetHighArray(DataSource).ElementAt(index));
        }
        public double Low(int index)
        {
            return GetLowValue(GetLowArray(DataSource).ElementAt(index));
        }
    }
}
