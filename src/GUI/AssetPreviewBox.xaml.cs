using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using ChartSellaVik.Data;
using System.Windows.Media.Animation;
namespace ChartSellaVik.GUI
{
    public partial class AssetPreviewBox : UserControl
    {
        public enum States
        {
            Startup,         // default; asset preview box initialized but not anything else
            Active,          // asset preview box finished follow up downloads
            DownloadProblem, // asset preview box encountered a download error
            CouldNotFind,    // asset preview box could not find ticker in database
        }

        public States State { get; private set; }
        public Asset asset; // holds asset information - see ChartSellaVik.Data.Asset
        public MainWindow MainWindow; // points to MainWindow - used for callback in event unhandled by the asset preview box

        /// <summary>
        /// constructor
        /// </summary>
        /// <param name="_asset">Asset object containing the ticker and data</param>
        /// <param name="_MainWindow">main window</param>
        public AssetPreviewBox(Asset _asset, MainWindow _MainWindow)
        {
            // Must run before SetState, which shows and hides the named grids and label created
            // here.
            InitializeComponent();
            // The Loading message shows until the first percent-change binding update switches the
            // box to Active.
            SetState(States.Startup);
            asset = _asset;
            this.MainWindow = _MainWindow;
            // Set after asset is assigned so the bindings, including the one that fires
            // PercentChange_TargetUpdated, read from this asset.
            DataContext = asset;
        }

        /// <summary>
        /// shows a message in the universal message label for this asset preview box
        /// </summary>
        /// <param name="message">message string to show</param>
        /// <returns>a Label object to potentially set more properties</returns>
        public Label ShowMessage(string message)
        {
            // hide everything else
            MainGrid.Visibility = Visibility.Hidden;
            // Hidden rather than Collapsed keeps the layout space, so the box does not resize when
            // switching between message and data.
            MessageGrid.Visibility = Visibility.Visible;

            MessageLabel.Content = message;
            return MessageLabel;
        }

        /// <summary>
        /// hide the universal message
        /// </summary>
        public void HideMessage()
        {
            // hide everything else
            MainGrid.Visibility = Visibility.Visible;
            MessageGrid.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// shows controls (like remove button) for assset preview box, mouseover controls effect
        /// </summary>
        public void ShowControls()
        {
            DeleteButton.Visibility = System.Windows.Visibility.Visible;
        }

        /// <summary>
        /// hides controls (like remove button) for assset preview box
        /// </summary>
        public void HideControls()
        {
            DeleteButton.Visibility = System.Windows.Visibility.Hidden;
        }
        /// <summary>
        /// sets UI animations based on the asset preview box's state
        /// </summary>
        /// <param name="newState">state to set</param>
        public void SetState(States newState)
        {
            State = newState;
            switch (newState)
            {
                case States.Startup:
                    // A resource reference makes the text follow the theme brush. Assigning
                    // Foreground directly, as for DownloadProblem, replaces that reference until
                    // it is set again.
                    ShowMessage("Loading...").SetResourceReference(Control.ForegroundProperty, "MainTitleBrush");
                    break;
                case States.Active:
                    HideMessage();
                    break;
                case States.DownloadProblem:
                    ShowMessage("Error Downloading Data").Foreground = Brushes.Red;
                    break;
                case States.CouldNotFind:
                    ShowMessage("Did not find what you searched for.").SetResourceReference(Control.ForegroundProperty, "MainTitleBrush");
                    break;
                default:
                    break;
            }
        }
        #region GUI EVENTS 
        private void ControlGrid_MouseUp(object sender, MouseButtonEventArgs e)
        {
            MainWindow.AssetPreviewBoxClicked(this);
        }

        private void Grid_MouseEnter(object sender, MouseEventArgs e)
        {
            ShowControls();
        }

        private void Grid_MouseLeave(object sender, MouseEventArgs e)
        {
            HideControls();
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            MainWindow.RemoveAsset(this);
            // Marks the click handled so it routes no further up the tree.
            e.Handled = true;
        }
        /// <summary>
        /// animated flashes red or green behind the percent change background when refreshed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void PercentChange_TargetUpdated(object sender, DataTransferEventArgs e)
        {
            // Any update of the percent-change binding counts as a completed download and hides
            // the message.
            SetState(States.Active);

            // Zero change counts as positive and flashes green.
            if (asset.ChangeInPercent >= 0)
            {
                BackgroundDisplay.Background = Brushes.LimeGreen; // green if positive
            }
            else
            {
                BackgroundDisplay.Background = Brushes.Red;
            }
            // Fades in over 0.25 s and, with AutoReverse, back out over another 0.25 s. The
            // background ends fully transparent after 0.5 s.
            DoubleAnimation da = new DoubleAnimation(0,1, new Duration(TimeSpan.FromSeconds(.25)));
            da.AutoReverse = true;
            // Starting a new animation replaces one still running, so rapid updates restart the
            // flash.
            BackgroundDisplay.BeginAnimation(Control.OpacityProperty, da);
        }
        #endregion



    }
}
