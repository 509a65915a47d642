using System;
using System.ComponentModel;
using System.Deployment.Application;

namespace ChartSellaVik.Helper
{
    /// <summary>
    /// Checks for and installs ClickOnce updates of the program.
    /// </summary>
    public static class Updater
    {
        #region Events

        public static event Action<bool> UpdateAvailableEvent;

        public delegate void ProgressChangedHandler(DeploymentProgressChangedEventArgs e);
        public static event ProgressChangedHandler ProgressChanged;

        public delegate void UpdateCompletedHandler(AsyncCompletedEventArgs e);
        public static event UpdateCompletedHandler UpdateCompleted;

        public delegate void ErrorWithUpdatingHandler(Exception e);
        public static event ErrorWithUpdatingHandler ErrorWithUpdating;

        #endregion // Events

        static bool updating;

        #region Methods

        public static void CheckForUpdate()
        {
            if (!ApplicationDeployment.IsNetworkDeployed)
                return;
            try
            {
                UpdateCheckInfo info = ApplicationDeployment.CurrentDeployment.CheckForDetailedUpdate();
                Debug.WriteLine("Update available: " + info.UpdateAvailable);
                if (info.UpdateAvailable && UpdateAvailableEvent != null)
                    UpdateAvailableEvent(info.IsUpdateRequired);
            }
            catch (Exception e)
            {
                Debug.WriteLine("Could not check for an update: " + e.Message);
            }
        }

        public static void UpdateAsync()
        {
            try
            {
                ApplicationDeployment deployment = ApplicationDeployment.CurrentDeployment;
                deployment.UpdateProgressChanged += (s, e) => { if (ProgressChanged != null) ProgressChanged(e); };
                deployment.UpdateCompleted += (s, e) =>
                {
                    updating = false;
                    if (e.Error != null)
                    {
                        if (ErrorWithUpdating != null) ErrorWithUpdating(e.Error);
                    }
                    else if (!e.Cancelled && UpdateCompleted != null)
                        UpdateCompleted(e);
                };
                updating = true;
                deployment.UpdateAsync();
            }
            catch (Exception e)
            {
                updating = false;
                if (ErrorWithUpdating != null) ErrorWithUpdating(e);
            }
        }

        public static void CancelUpdating()
        {
            if (updating)
                ApplicationDeployment.CurrentDeployment.UpdateAsyncCancel();
        }

        #endregion // Methods
    }
}
