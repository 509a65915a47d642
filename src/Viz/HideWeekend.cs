using System;
using System.Windows;

namespace ChartSellaVik.Viz
{
	/// <summary>
	/// Maps OA-date X values onto a scale with the two days where input % 7 is 0 or 1 removed, so
	/// plotted days have no gaps; Hide switches this off for every caller.
	/// </summary>
	public class HideWeekend
	{
		public static bool Hide = true;
		
		public static double Compress(DateTime input)
        {																																															
			return Compress(input.ToOADate());
        }
		
		/// <summary>
        /// Takes X and Compresses it by removing Saturday and Sunday's. Check with the Hide bool if this is * required
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static double Compress(double input)
        {            
            if (!Hide)
                return input;
				
			// Only exact whole values of the removed days return NaN. Example: 9 becomes 9 - 1 - 1
			// - 1 = 6, and 2..6 become 1..5, so kept days stay consecutive.
			if (input % 7 == 0 || ((input - 1) % 7 == 0))
			    return double.NaN;

            return input - 1 - Math.Floor(input / 7) - Math.Floor((input - 1) / 7);
        }
		
		public static Point Compress(Point p)
        {			
            p.X = Compress(p.X);
			return p;
        }
		
		public static double CompressUp(DateTime input)
        {																																															
			return CompressUp(input.ToOADate());
        }
		
		/// <summary>
        /// Takes X and Compresses it by removing Saturday and Sunday's. Check with the Hide bool if this is * required
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static double CompressUp(double input)
        {
            if (!Hide)
                return input;
				
			// Removed days move forward to the next kept day: 7 and 8 both become 9, which
			// compresses to 6.
			if (input % 7 == 0)
			    input+=2;
			else if ((input - 1) % 7 == 0)
				input+=1;
				
			return input - 1 - Math.Floor(input / 7) - Math.Floor((input - 1) / 7);
        }
		
		public static Point CompressUp(Point p)
        {			
            p.X = CompressUp(p.X);
			return p;
        }

        /// <summary>
        /// Takes an X that has been compressed and expands it back to the original number *not a screen coordinate
        /// </summary>
        /// <param name="input"></param>
        /// <returns></returns>
        public static double Expand(double input)
        {
            if (!Hide)
                return input;
            // Inverse of Compress for whole days: 6 becomes 6 + 1 = 7, then 7 + 1 + 1 = 9.
            double expanded = input + Math.Floor((input - 1) / 5d);
            expanded = expanded + Math.Floor((expanded - 1) / 6d) + 1d;
            return expanded;
        }
		
		public static Point Expand(Point p)
        {			
            p.X = Expand(p.X);
			return p;
        }
		
		public static DateTime ExpandToDateTime(double input)
        {
			if (!Hide)
					return DateTime.FromOADate(input);
				
            double expanded = input + Math.Floor((input - 1) / 5d);
            expanded = expanded + Math.Floor((expanded - 1) / 6d) + 1d;
            return DateTime.FromOADate(expanded);
        }
    }
}
