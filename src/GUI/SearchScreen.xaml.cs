/*
 * Lets the user type a query, runs it through a SellaVikSearch, and shows a loading state, a
 * message or a grid of matching assets. Clicking the button, or pressing Return in the input box,
 * starts a search. The Search object's started and complete events then switch the display, and
 * the complete handler fills the grid. Releasing the mouse over a selected result raises this
 * control's OnSearchComplete with that Asset.
 */
using System.Collections.Generic;
using ChartSellaVik.Data.Search;

using System.Windows.Input;
using System.Windows;
using System.Windows.Controls;
using ChartSellaVik.Data;

namespace ChartSellaVik.GUI
{
    public partial class SearchScreen : UserControl
    {
        public Search Search = new SellaVikSearch();
        /// <summary>
        /// Makes the first mouse-over of the input box clear its text and focus it, once only.
        /// </summary>
        bool firstclick = true;
        public SearchScreen()
        {
            this.InitializeComponent();
            Search.OnSearchComplete += new Search.SearchCompleteHandler(yahooSearchComplete);
            Search.OnSearchStarted += new Search.SearchStartedHandler(yahooSearchStarted);
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {

        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            BeginSearch();
        }

        void BeginSearch()
        {
            // Empty input starts nothing, so the current display stays as it is.
            if (this.InputBox.Text == "")
            {
                return;
            }

            this.Search.StartSearch(this.InputBox.Text);
        }

        /// <summary>
        /// The three display states: loading hides the result area, results show the grid, and a
        /// message shows the label in place of the grid.
        /// </summary>
        void ShowLoading()
        {
            this.Loading.Visibility = System.Windows.Visibility.Visible;
            this.ResultsBorder.Visibility = System.Windows.Visibility.Hidden;
        }

        void ShowResults()
        {
            this.Loading.Visibility = System.Windows.Visibility.Hidden;
            this.ResultsBorder.Visibility = System.Windows.Visibility.Visible;
            this.MessageLabel.Visibility = System.Windows.Visibility.Hidden;
            this.ResultGrid.Visibility = System.Windows.Visibility.Visible;
        }

        void ShowMessage(string text)
        {
            this.Loading.Visibility = System.Windows.Visibility.Hidden;
            this.ResultsBorder.Visibility = System.Windows.Visibility.Visible;
            this.MessageLabel.Visibility = System.Windows.Visibility.Visible;
            this.ResultGrid.Visibility = System.Windows.Visibility.Hidden;
            this.MessageLabel.Content = text;
        }


        void yahooSearchComplete(Search.SearchStatus status,
                                                 List<Asset> assets)
        {
            // The grid is cleared before the status is checked, so an error leaves no old results
            // behind; a status other than the three below leaves the visibility as it was.
            this.ResultGrid.Items.Clear();
            if (status == ChartSellaVik.Data.Search.Search.SearchStatus.DownloadError)
            {
                ShowMessage("There was a problem connecting to the internet. Please check your connection.");
            }
            else if (status == ChartSellaVik.Data.Search.Search.SearchStatus.ServerIsBlank)
            {
                ShowMessage("The data server is having some difficulty. Please Try again.");
            }
            else if (status == ChartSellaVik.Data.Search.Search.SearchStatus.OK)
            {
                // A successful search with no matches is reported as a message rather than an
                // empty grid.
                if (assets.Count == 0)
                {
                    ShowMessage("Could not find anything.");
                }
                else
                {
                    foreach (Asset a in assets)
                    {
                        this.ResultGrid.Items.Add(a);
                    }
                    ShowResults();
                }
            }
        }

        void yahooSearchStarted(string text)
        {
            ShowLoading();
        }

        private void UserControl_KeyUp(object sender, KeyEventArgs e)
        {
            // Return only searches while the input box has focus.
            if (e.Key == Key.Return && this.InputBox.IsFocused)
            {
                BeginSearch();
            }
        }
        public delegate void SearchCompleteHandler(object sender, Asset asset);

        /// <summary>
        /// Starting with an empty delegate lets the event be raised without a null check even when
        /// nothing is subscribed.
        /// </summary>
        public event SearchCompleteHandler OnSearchComplete = delegate { };
        private void InputBox_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            if (firstclick)
            {
                this.InputBox.Text = "";
                this.InputBox.Focus();
                this.firstclick = false;
            }
        }

        private void ResultGrid_MouseUp(object sender, MouseButtonEventArgs e)
        {
            if (this.ResultGrid.IsMouseOver)
            {
                // The selected item is passed on as an Asset; the complete handler fills the grid
                // only with Asset objects.
                if (this.ResultGrid.SelectedItem != null)
                {
                    this.OnSearchComplete(this, this.ResultGrid.SelectedItem as Asset);
                }
            }
        }

    }
}
