/*
 * Control for entering a registration key. The click handler trims the key, disables the button
 * and checks the key on a background thread. It then returns to the control's thread to show the
 * outcome. The close button only raises Close.
 */
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using ChartSellaVik.Helper;
using RegistrationResult = ChartSellaVik.legal.Registration.RegistrationResult;

namespace ChartSellaVik.GUI
{
    /// <summary>
    /// Interaction logic for Registration.xaml
    /// </summary>
    public partial class Registration : UserControl
    {
        public Registration()
        {
            InitializeComponent();
        }

        public delegate void CloseHandler();

        public event CloseHandler Close;

        private void RegisterButton_Click(object sender, RoutedEventArgs e)
        {
            string key = KeyBox.Text.Trim();
            // Disabled so that a second click cannot start another check while one is running.
            RegisterButton.IsEnabled = false;
            ResultText.Text = "Registering...";
            ThreadManager.RunThread(delegate()
            {
                Thread.CurrentThread.Name = "Registration Thread";
                RegistrationResult result = legal.Registration.Register(key);
                // The text and button are changed only inside Dispatch, back on the control's
                // thread.
                ThreadManager.Dispatch(this, delegate()
                {
                    switch (result)
                    {
                        case RegistrationResult.Validated:
                            ResultText.Text = "Thank you! Your key is validated and " + Program.DisplayName + " is registered.";
                            break;
                        case RegistrationResult.Invalid:
                            ResultText.Text = "That key is not valid. Please check it and try again.";
                            break;
                        case RegistrationResult.InUse:
                            ResultText.Text = "That key is already in use on another computer.";
                            break;
                        // Any other result is shown as a problem reaching the registration server.
                        default:
                            ResultText.Text = "There was a problem contacting the registration server. Please try again later.";
                            break;
                    }
                    // The button stays disabled after a validated key and is enabled again for any
                    // other outcome, so the user can try again.
                    RegisterButton.IsEnabled = result != RegistrationResult.Validated;
                });
            });
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
