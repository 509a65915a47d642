/*
 * Converts a number to a brush for XAML bindings: zero and positive values give lime green,
 * negative values give red, and converting back is not supported.
 */
using System;

namespace ChartSellaVik.GUI
{
	using System.Windows.Data;
	using System.Windows.Media;

	[ValueConversion(typeof(double), typeof(System.Windows.Media.Brush))]
	public class ColorConverter : IValueConverter
	{
		public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			double v = (double)value;

			if (v >= 0)
				return Brushes.LimeGreen;
			else
				return Brushes.Red;
		}
		public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new System.NotSupportedException();
		}
	}
}
