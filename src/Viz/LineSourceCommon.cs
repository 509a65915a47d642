using System;
using System.Collections.Generic;
using System.Windows;

namespace ChartSellaVik.Viz
{
    /// <summary>
    /// Contains functions for making LineSources from collections of the most common types.
    /// </summary>
    public class LineSourceCommon
    {
        /// <summary>
        /// Creates a LineSource from a pair of arrays holding doubles.
        /// </summary>
        /// <param name="X">An array of double values, presumably representing X values.</param>
        /// <param name="Y">An array of double values, presumably representing Y values.</param>
        /// <returns>A LineSource, which represents the pair of arrays as a collection of pairs of values.</returns>
        public static LineSource<double[][], double, double> FromDoubleDouble(double[] X, double[] Y)
        {
            if (X.Length != Y.Length)
            {
                throw new Exception("X array is not the same size as Y array");
            }

            return new LineSource<double[][], double, double>(new double[][] { X, Y })
            {
                GetXArray = (x => x[0]),
                GetXValue = (x => x),
                GetYArray = (y => y[1]),
                GetYValue = (y => y),
            };
        }

        public static LineSource<IEnumerable<Point>, Point, Point> FromPoint(
            IEnumerable<Point> PointSource)
        {
            return new LineSource<IEnumerable<Point>, Point, Point>(PointSource)
            {
                GetXArray = (x => x),
                GetXValue = (x => x.X),
                GetYArray = (y => y),
                GetYValue = (y => y.Y),
            };
        }
    }
}
