/*
 * Converts a signed number to a brush for bindings: green above zero, red below and black at zero;
 * converting back throws.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Globalization;

namespace ChartSellaVik.Testing
{
    [ValueConversion(typeof(double), typeof(System.Windows.Media.Brush))]
    public class ColorConverter : IValueConverter
    {
        public object Convert(object values, Type targetType, object parameter, CultureInfo culture)
        {
            // Only a boxed double passes this cast; NaN fails both comparisons and yields black.
            var value = (double)values;
            if (value > 0)
            {
                return System.Windows.Media.Brushes.Green;
            }
            else if (value < 0)
            {
                return System.Windows.Media.Brushes.Red;
            }
            else
            {
                return System.Windows.Media.Brushes.Black;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
