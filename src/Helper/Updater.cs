/*
 * Wraps ClickOnce updating in static events. CheckForUpdate asks the deployment whether an update
 * exists and raises UpdateAvailableEvent, passing whether the update is required. UpdateAsync
 * starts the download and forwards progress, completion and errors through the other events. The
 * updating flag records whether a download is running, so CancelUpdating only reaches the
 * deployment while one is. Outside a network deployment, CheckForUpdate returns at once.
 */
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

        /// <summary>
        /// The argument is UpdateCheckInfo.IsUpdateRequired.
        /// </summary>
        public static event Action<bool> UpdateAvailableEvent;

        public delegate void ProgressChangedHandler(DeploymentProgressChangedEventArgs e);
        public static event ProgressChangedHandler ProgressChanged;

        public delegate void UpdateCompletedHandler(AsyncCompletedEventArgs e);
        public static event UpdateCompletedHandler UpdateCompleted;

        public delegate void ErrorWithUpdatingHandler(Exception e);
        public static event ErrorWithUpdatingHandler ErrorWithUpdating;

        #endregion // Events

        static bool updating;
        static bool handlersAdded;

        #region Methods

        public static void CheckForUpdate()
        {
            // When the program was not installed through ClickOnce, CurrentDeployment would throw,
            // so no check is made.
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
                // A failed check is only logged.
                Debug.WriteLine("Could not check for an update: " + e.Message);
            }
        }

        public static void UpdateAsync()
        {
            // Kept so the flag can be restored if starting the update fails.
            bool wasUpdating = updating;
            try
            {
                ApplicationDeployment deployment = ApplicationDeployment.CurrentDeployment;
                // the deployment is the same object on every call: its handlers are added once
                if (!handlersAdded)
                {
                    deployment.UpdateProgressChanged += (s, e) => { if (ProgressChanged != null) ProgressChanged(e); };
                    deployment.UpdateCompleted += (s, e) =>
                    {
                        // Cleared on every completion, including cancelled and failed ones.
                        updating = false;
                        // A cancelled update raises neither UpdateCompleted nor ErrorWithUpdating.
                        if (e.Error != null)
                        {
                            if (ErrorWithUpdating != null) ErrorWithUpdating(e.Error);
                        }
                        else if (!e.Cancelled && UpdateCompleted != null)
                            UpdateCompleted(e);
                    };
                    handlersAdded = true;
                }
                // Set before starting, so from here on a cancel request reaches the deployment.
                updating = true;
                deployment.UpdateAsync();
            }
            catch (Exception e)
            {
                // a call that fails while an update runs leaves that update running
                updating = wasUpdating;
                if (ErrorWithUpdating != null) ErrorWithUpdating(e);
            }
        }

        public static void CancelUpdating()
        {
            if (updating)
                CancelDeploymentUpdate();
        }

        // apart from CancelUpdating, so that shutting down never loads ClickOnce when no update runs
        static void CancelDeploymentUpdate()
        {
            ApplicationDeployment.CurrentDeployment.UpdateAsyncCancel();
        }

        #endregion // Methods
    }
}
