/*
 * Window whose content and layout come from its XAML via InitializeComponent.
 */
using System.Windows;


namespace ChartSellaVik.GUI
{
    public partial class SplashScreen : Window
    {
        public SplashScreen()
        {
            InitializeComponent();
        }
    }
}
