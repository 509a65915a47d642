/*
 * Test window whose constructor downloads a web page through the helper's client and prints its
 * length. Its handlers log the double-clicked grid row's name, toggle a column header's visibility
 * on click, and clamp numeric text input to between 1 and 10. Also declares Asset, a plain set of
 * stock fields for grid rows.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ChartSellaVik.Data.AI;
using ChartSellaVik.Helper;

namespace ChartSellaVik.Testing
{
    /// <summary>
    /// Interaction logic for Test.xaml
    /// </summary>
    public partial class Test : Window
    {
        public ICollectionView Customers { get; private set; }
        String desktop = @"C:\Users\Elbezo\Desktop\";
        List<Asset> Assets = new List<Asset>();

        public Test()
        {
            InitializeComponent();

            // For testing the internet request
            var wc = Internet.CreateWC();
            // A blocking call on the constructing thread; a failed request throws out of the
            // constructor, so the window is not created.
            var cont = wc.DownloadString("http://www.google.com");
            Console.WriteLine(cont.Length);
        }

        private void DataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The as cast yields null when no row is selected or the row is not an Asset, and that
            // case is skipped.
            Asset asset = (sender as DataGrid).SelectedItem as Asset;
            if (asset != null)
                Debug.WriteLine(asset.Name);
        }

        private void StackPanel_MouseUp(object sender, MouseButtonEventArgs e)
        {
            // Any state other than Collapsed, including Hidden, becomes Collapsed.
            if (this.NameHeader.Visibility == Visibility.Collapsed)
            {
                this.NameHeader.Visibility = Visibility.Visible;
            }
            else
            {
                this.NameHeader.Visibility = Visibility.Collapsed;
            }
        }

        private void textBox1_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            const double MinVal = 1;
            const double MaxVal = 10;

            var textBox = sender as TextBox;
            // Rebuilds the text as it would read after this keystroke: removes the selection, then
            // inserts the typed text at the caret. Example: "5" plus typed "0" gives "50".
            var selectedText = textBox.Text.Remove(textBox.SelectionStart, textBox.SelectionLength);
            var currentText = e.Text;
            var combinedText = selectedText.Insert(textBox.SelectionStart, currentText);

            double val;

            if (!double.TryParse(combinedText, out val))
            {
                // Setting Handled cancels the keystroke, so text that would not parse is never
                // entered.
                e.Handled = true;
            }
            else if (val < MinVal)
            {
                // Out-of-range input is replaced by the bound and selected, so the next keystroke
                // overwrites it; "50" becomes "10".
                textBox.Text = MinVal.ToString();
                textBox.SelectAll();
                e.Handled = true;
            }
            else if (val > MaxVal)
            {
                textBox.Text = MaxVal.ToString();
                textBox.SelectAll();
                e.Handled = true;
            }
        }
    }

    public class Asset
    {
        public string Symbol { get; set; }
        public string Name { get; set; }
        public string Industry { get; set; }
        public string Sector { get; set; }
        public double PE { get; set; }
        public double EPS { get; set; }
        public double DivYield { get; set; }
        public int Shares { get; set; }
    }
}
