/*
 * Turns two bound values into a Rect anchored at the origin for a WPF multi-binding. Only the
 * forward direction works, and converting back throws.
 */
using System;
using System.Windows;
using System.Windows.Data;

namespace ChartSellaVik.GUI
{
    public class RectangleConverter : IMultiValueConverter
    {
        #region IMultiValueConverter Members

        public object Convert(
            object[] values,
            Type targetType,
            object parameter,
            System.Globalization.CultureInfo culture)
        {
            // values[0] becomes the width and values[1] the height, so 200 and 50 give a 200 by 50
            // rectangle at 0,0. Both values must be boxed doubles, or the cast throws.
            return new Rect(0, 0, (double)values[0], (double)values[1]);
        }

        public object[] ConvertBack(
            object value,
            Type[] targetTypes,
            object parameter,
            System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
        #endregion
    }
}
