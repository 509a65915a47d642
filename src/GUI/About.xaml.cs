/*
 * Fills the About panel with the description, the version and a bound counter, and hides the
 * purchase prompt for registered copies. It raises Close when the close button is pressed, so the
 * hosting code can remove the panel.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

using ChartSellaVik.Data;
using ChartSellaVik.legal;

namespace ChartSellaVik.GUI
{
    /// <summary>
    /// Interaction logic for About.xaml
    /// </summary>
    public partial class About : UserControl
    {
        string description = "This program is brought to you by The Helping Hands project aiming to vaccinate one million children against polio around the world.";
        
        public About()
        {
            InitializeComponent();
            Description.Text = string.Format(description, Program.DisplayName);
            VersionLabel.Content = "Version: " + Program.CurrentVersion();
            TotalChildren.Content = "";
            if (legal.Registration.IsRegistered)
                BuyNowBorder.Visibility = System.Windows.Visibility.Hidden;
            // The counter is bound to the application settings object, so it follows any change to
            // children_count there. The format groups thousands, so 1234567 shows as "1,234,567
            // Children Saved!".
            TotalChildren.SetBinding(ContentControl.ContentProperty, new Binding("children_count") { Source = (Properties.Settings.Default) });
            TotalChildren.ContentStringFormat = "{0:#,0} Children Saved!";
        }

        public delegate void CloseHandler();

        public event CloseHandler Close;

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start("http://www.product-site.example/buynow/");
        }

        private void content_MouseUp(object sender, MouseButtonEventArgs e)
        {

        }

        private void Label_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // If the browser cannot be started, the exception is swallowed, so the click shows no
            // error.
            try
            {
                System.Diagnostics.Process.Start("http://www.product-site.example");
            }
            catch
            {

            }
        }
    }
}
