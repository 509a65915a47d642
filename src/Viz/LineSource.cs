/*
 * Adapts any parent object to ILineSource through delegates that pick its X and Y sequences and
 * turn elements into doubles. Each call fetches the sequences from DataSource again, so changes to
 * the parent's lists show without rebuilding the source. DateTime X values also pass through
 * HideWeekend.Compress.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace ChartSellaVik.Viz
{
    public class LineSource<Parent, XType, YType> : ILineSource
    {
        public Parent DataSource { get; set; }
        public Func<Parent, IEnumerable<XType>> GetXArray { get; set; }
        public Func<XType, double> GetXValue { get; set; }
        public Func<Parent, IEnumerable<YType>> GetYArray { get; set; }
        public Func<YType, double> GetYValue { get; set; }

        public LineSource(Parent _DataSource)
        {
            this.DataSource = _DataSource;
        }

        public int Count()
        {
            // A null parent or null X sequence counts as no points; the Y sequence is assumed to
            // match the X length.
            if (DataSource == null || this.GetXArray(this.DataSource) == null)
            {
                return 0;
            }
            else
            {
                return this.GetXArray(DataSource).Count();
            }
        }

        public double X(int index)
        {
            if (typeof(XType) != typeof(DateTime))
            {
                // ElementAt uses the indexer for lists but walks other sequences from the start on
                // every call.
                return GetXValue(this.GetXArray(this.DataSource).ElementAt(index));
            }
            return HideWeekend.Compress(GetXValue(GetXArray(this.DataSource).ElementAt(index)));
        }

        public double Y(int index)
        {
            return this.GetYValue(this.GetYArray(this.DataSource).ElementAt(index));
        }

        public Point GetAt(int index)
        {
            return new Point(
                X(index),
                Y(index));
        }
    }
}
