/*
 * Window that shows the progress of an application update driven by the static Helper.Updater. It
 * has four panels: available, progress, completed and error. It always shows exactly one, by
 * hiding all of them and then showing one. Update events switch panels through
 * ThreadManager.Dispatch. The window subscribes when constructed and unsubscribes when closed, so
 * a closed window no longer receives events.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ChartSellaVik.Helper;
using System.Deployment.Application;
using System.Xml.Serialization;

namespace ChartSellaVik.GUI
{
    public partial class Updater : Window
    {
        #region Initialization

        public Updater()
        {
            InitializeComponent();

            Helper.Updater.ProgressChanged += new Helper.Updater.ProgressChangedHandler(ProgressChanged);
            Helper.Updater.UpdateCompleted += new Helper.Updater.UpdateCompletedHandler(Done);
            Helper.Updater.ErrorWithUpdating += new Helper.Updater.ErrorWithUpdatingHandler(Error);
            Closed += delegate
            {
                // Removing with new delegate instances works because delegates compare equal when
                // they wrap the same method on the same target.
                Helper.Updater.ProgressChanged -= new Helper.Updater.ProgressChangedHandler(ProgressChanged);
                Helper.Updater.UpdateCompleted -= new Helper.Updater.UpdateCompletedHandler(Done);
                Helper.Updater.ErrorWithUpdating -= new Helper.Updater.ErrorWithUpdatingHandler(Error);
            };

            HideAll();
            AvailablePanel.Visibility = System.Windows.Visibility.Visible;
        }

        #endregion // Initialization

        #region Methods

        private void HideAll()
        {
            AvailablePanel.Visibility = System.Windows.Visibility.Collapsed;
            ProgressPanel.Visibility = System.Windows.Visibility.Collapsed;
            CompletedPanel.Visibility = System.Windows.Visibility.Collapsed;
            ErrorPanel.Visibility = System.Windows.Visibility.Collapsed;
        }

        private void ProgressChanged(DeploymentProgressChangedEventArgs e)
        {
            // Controls are changed inside ThreadManager.Dispatch with this window, not directly in
            // the handler.
            ThreadManager.Dispatch(this, delegate
            {
                HideAll();
                ProgressPanel.Visibility = System.Windows.Visibility.Visible;
                // ProgressPercentage runs from 0 to 100 and is shown both on the bar and as text
                // such as "45%".
                ProgressBar1.Value = e.ProgressPercentage;
                ProgressLabel.Content = e.ProgressPercentage.ToString() + "%";
            });
        }

        private void Done(System.ComponentModel.AsyncCompletedEventArgs e)
        {
            ThreadManager.Dispatch(this, delegate
            {
                HideAll();
                CompletedPanel.Visibility = System.Windows.Visibility.Visible;
            });
        }

        private void Error(Exception e)
        {
            ThreadManager.Dispatch(this, delegate
            {
                HideAll();
                ErrorPanel.Visibility = System.Windows.Visibility.Visible;
            });
        }

        #endregion // Methods

        #region Events

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Starts the update and switches straight to the progress panel with the bar at 0.
            Helper.Updater.UpdateAsync();
            HideAll();
            ProgressPanel.Visibility = System.Windows.Visibility.Visible;
            ProgressBar1.Value = 0;
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            Close();
        }

        #endregion // Events
    }
}
