/*
 * Converts a boolean to a WPF Visibility, giving Visible for true and Collapsed for false, which
 * also removes the element from layout; converting back throws.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using ChartSellaVik.Viz;
using Color = System.Windows.Media.Color;

namespace ChartSellaVik.GUI
{
    [ValueConversion(typeof(double), typeof(bool))]
    class VisibilityConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The unboxing cast throws for null or any non-boolean value.
            var isVisible = (bool)value;
            if (isVisible)
            {
                return Visibility.Visible;
            }
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
