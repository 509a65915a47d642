using System;
using System.Windows;

namespace ChartSellaVik.Helper
{
    public class ControlMethods
    {
        /// <summary>
        /// Runs the action now if the element is loaded, and each time it is loaded again.
        /// </summary>
        public static void OnLoaded(FrameworkElement element, Action action)
        {
            if (element.IsLoaded)
                action();
            element.Loaded += (sender, e) => action();
        }
    }
}
