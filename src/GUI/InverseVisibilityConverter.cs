/*
 * A one-way WPF value converter that shows an element when the bound bool is false and collapses
 * it when the bool is true.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace ChartSellaVik.GUI
{
    [ValueConversion(typeof(bool), typeof(Visibility))]
    internal class InverseVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unboxing throws if the bound value is null or is not a bool.
            bool isVisible = (bool)value;
            if (!isVisible)
            {
                return Visibility.Visible;
            }
            // Collapsed rather than Hidden, so the element also gives up its layout space.
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Only one-way bindings can use this converter, because converting back throws.
            throw new NotSupportedException();
        }
    }
}
