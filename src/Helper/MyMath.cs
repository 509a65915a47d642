/*
 * Small numeric helpers that clamp a value, pick the later of two dates and test a double for
 * being finite.
 */
using System;
using System.Windows;

namespace ChartSellaVik.Helper
{
    public static class MyMath
    {
		public static double Cap(double value, double min, double max)
		{			
			// Max is applied last, so if min exceeds max the result is max; e.g. Cap(5, 0, 3) is
			// 3.
			return Math.Min(Math.Max(value, min), max); 
		}
		
        public static DateTime Max(DateTime a, DateTime b)
        {
            return DateTime.FromOADate(Math.Max(a.ToOADate(), b.ToOADate()));
        }
		
		public static bool IsFinite(this double x)
		{
			return !double.IsInfinity(x) && !double.IsNaN(x);
		}
    }
}
