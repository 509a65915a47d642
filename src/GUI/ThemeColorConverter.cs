/*
 * Converts a numeric change into a brush for WPF bindings: zero or above gives the green brush and
 * below zero the red one, both fixed at construction. Converting back is not supported.
 */
using System;
using System.Windows.Data;
using System.Globalization;
using System.Windows.Media;

namespace ChartSellaVik.GUI
{
    [ValueConversion(typeof(double), typeof(System.Windows.Media.Brush))]
    public class ThemeColorConverter : IValueConverter
    {
        private Brush red;

        private Brush green;

        public ThemeColorConverter(Brush red, Brush green)
        {
            this.red = red;
            this.green = green;
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            double change = (double)value;

            // A NaN change fails both comparisons and falls through to white.
            if (change >= 0)
                return green;
            else if (change < 0)
                return red;
            else
                return Brushes.White;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
