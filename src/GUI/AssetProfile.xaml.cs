/*
 * Shows one asset's chart panel and moves it through four visual states while the asset's price
 * history downloads on a background thread. SetAsset and the retry button call
 * DownloadHistoricalData, which switches to DownloadingData, tells any running Worker to stop and
 * starts a new one. The Worker loads prices off the UI thread and reports failures through the
 * dispatcher. Unless it was stopped, it then sets Active and updates ChartBoard when the asset has
 * data, or sets ProblemDownloading when it does not. SetState is the one place that maps a state
 * to the visibility of the loading, message and chart elements.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ChartSellaVik.Helper;
using ChartSellaVik.Data;
using static ChartSellaVik.Data.SellaVik;

namespace ChartSellaVik.GUI
{
    /// <summary>
    /// Interaction logic for AssetProfile.xaml
    /// </summary>
    public partial class AssetProfile : UserControl
    {
        public enum States { Empty, Active, DownloadingData, ProblemDownloading};
        #region properties
        
        
        public Asset Asset { get; set; }
        /// <summary>
        /// The most recently started worker. Only this one may still update the panel, because each
        /// earlier worker has been told to stop.
        /// </summary>
        private AssetProfile.Worker AssetWorkThread = null;
        
        public MainWindow MainWindow;
        public States State { get; set; }
        #endregion
        public AssetProfile()
            
        {
            InitializeComponent();
            SetState(States.Empty);
        }
        
        #region public methods
        public void SetAsset(Asset asset)
        {
            // Passing the same asset reference again does nothing, so selecting the same asset
            // twice does not restart the download.
            if (Asset == asset)
                return;

            Asset = asset;

            DownloadHistoricalData();
        }

        public void DownloadHistoricalData()
        {
            SetState(States.DownloadingData);

            // Stopping only clears the old worker's flag. Its thread keeps running LoadPrices but
            // skips the final UI update, so a slow earlier download cannot overwrite the state set
            // by a newer one.
            if (AssetWorkThread != null)
                AssetWorkThread.RequestStop();

            

            AssetWorkThread = new Worker(this);
            new System.Threading.Thread(new System.Threading.ThreadStart(AssetWorkThread.LoadPriceDataThread)).Start();
            
        }
        #endregion

        #region private methods
        



        private class Worker
        {
            private AssetProfile AP;

            public Worker(AssetProfile ap)
            {
                AP = ap;
            }

            /// <summary>
            /// Marked volatile so that RequestStop, called on the UI thread, is seen by the worker
            /// thread rather than a cached value.
            /// </summary>
            private volatile bool _DoWork = true;

            public void LoadPriceDataThread()
            {
                try
                {
                    Program.LoadPrices(AP.Asset, false);
                }
                catch (DownloadFailedException)
                {
                    ThreadManager.Dispatch(AP.MainWindow, () => { AP.MainWindow.DownloadError(); });
                }
                catch (Exception ex)
                {
                    ThreadManager.Dispatch(AP, () => { Message.Error(ex.Message); });
                }


                // The state is chosen by HasData, not by whether an exception occurred, so a
                // failed refresh of an asset that already has data still ends in Active.
                // Dispatcher.Invoke blocks this thread until the UI thread has applied the state.
                if (_DoWork)
                {
                    if (AP.Asset.HasData)
                        AP.Dispatcher.Invoke(new Action(() => { AP.SetState(States.Active); AP.ChartBoard.Update(AP.Asset); }));
                    else
                        AP.Dispatcher.Invoke(new Action(() => { AP.SetState(States.ProblemDownloading); }));
                }
            }
            public void RequestStop()
            {
                _DoWork = false;
            }
        }






        /// <summary>
        /// Queues the action at Loaded priority, which is below Render, so layout and rendering
        /// already queued run first. Invoke waits until the action has finished.
        /// </summary>
        public void TaskAfterRenders(Action a)
        {
            Dispatcher.Invoke(a, System.Windows.Threading.DispatcherPriority.Loaded);
        }

        private void ShowLoadingMessage(string Message)
        {
            FailedMessageBorder.Visibility = System.Windows.Visibility.Hidden;
            ContentGrid.Visibility = System.Windows.Visibility.Hidden;
            LoadingCircleBorder.Visibility = System.Windows.Visibility.Visible;
            LoadingMessage.Content = Message;
        }
        
        private void ShowNothing()
        {
            FailedMessageBorder.Visibility = System.Windows.Visibility.Hidden;
            ContentGrid.Visibility = System.Windows.Visibility.Hidden;
            LoadingCircleBorder.Visibility = System.Windows.Visibility.Hidden;
        }

        private void ShowSecondMessage(string Message)
        {
            FailedMessageBorder.Visibility = System.Windows.Visibility.Visible;
            LoadingCircleBorder.Visibility = System.Windows.Visibility.Hidden;
            ContentGrid.Visibility = System.Windows.Visibility.Visible;
            // The content grid stays visible but the chart is collapsed, so the message appears in
            // the chart's place.
            ChartBoard.Visibility = System.Windows.Visibility.Collapsed;
            SecondMessage.Visibility = System.Windows.Visibility.Visible;
            SecondMessage.Content = Message;

        }

        private void ShowChart()
        {
            FailedMessageBorder.Visibility = System.Windows.Visibility.Hidden;
            ContentGrid.Visibility = System.Windows.Visibility.Visible;
            SecondMessage.Visibility = System.Windows.Visibility.Hidden;
            LoadingCircleBorder.Visibility = System.Windows.Visibility.Collapsed;
            ChartBoard.Visibility = System.Windows.Visibility.Visible;
        }
        #endregion


        #region xaml methods
        public void SetState(States newState)
        {
            State = newState;
            switch (newState)
            {
                case States.Empty:
                    ShowNothing();
                    break;
                case States.DownloadingData:
                    ShowLoadingMessage("Downloading Data.");
                    break;
                case States.Active:
                    ShowChart();
                    break;
                case States.ProblemDownloading:
                    ShowSecondMessage("There was a problem downloading the data.");
                    break;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            DownloadHistoricalData();
        }
        #endregion
    }
}
