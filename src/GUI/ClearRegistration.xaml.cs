/*
 * Dialog that asks the user to confirm clearing the app's registration and reports the outcome.
 * The constructor shows the registration key and a confirm button only when the app is registered;
 * otherwise it says so and hides the Yes button. After a clear attempt, the Yes button is hidden
 * and the other button is relabelled Close, so the attempt cannot be repeated from the same
 * window.
 */
using System.Windows;
using System.Windows.Controls;

namespace ChartSellaVik.GUI
{
    /// <summary>
    /// Interaction logic for ClearRegistration.xaml
    /// </summary>
    public partial class ClearRegistration : Window
    {
        public ClearRegistration()
        {
            InitializeComponent();
            Message.TextAlignment = TextAlignment.Center;
            if (ChartSellaVik.legal.Registration.IsRegistered)
            {
                Message.Text = "Are you sure you want to clear your registration?\n " + ChartSellaVik.legal.Registration.RegistrationKey;
                // Relabelled No so the pair of buttons reads as an answer to the question.
                CloseButton.Content="No";
            }
            else
            {
                Message.Text = ":O! You aren't registered :(";
                YesButton.Visibility = Visibility.Collapsed;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // A false result is shown as a network problem. On success, the message includes the
            // value of RegistrationKey as read after the clear.
            bool result = ChartSellaVik.legal.Registration.ClearRegistration();
            if (result)
            {
                Message.Text = "Your registration is cleared.\nNext time you start this app, you will not be able to access the restricted content.\n\nHere is your registration key for future reference:\n\n" + ChartSellaVik.legal.Registration.RegistrationKey;
            }
            else
            {
                Message.Text = "There was a problem talking to the internet. Please try again later.";
            }
            YesButton.Visibility = Visibility.Collapsed;
            CloseButton.Content = "Close";
        }

        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
