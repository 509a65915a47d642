/*
 * Holds a series as two parallel lists, times in X and values in Y, which Add keeps the same
 * length by appending to both.
 */
using System;
using System.Collections.Generic;

namespace ChartSellaVik.Data
{
    public class TimeSeries
    {
        public List<DateTime> X = new List<DateTime>();
        public List<double> Y = new List<double>();

        public void Add(DateTime x, double y)
        {
            X.Add(x);
            Y.Add(y);
        }

    }
}
