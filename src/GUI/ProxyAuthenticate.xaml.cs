using System.Windows;
using System.Windows.Controls;
using ChartSellaVik.Helper;

namespace ChartSellaVik.GUI
{
    /// <summary>
    /// Interaction logic for ProxyAuthenticate.xaml
    /// </summary>
    public partial class ProxyAuthenticate : Window
    {
        public string username;
        public string password;

        public ProxyAuthenticate()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Closes
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // Closes without calling SetCredentials, so username and password stay unset.
            this.Close();
        }


        /// <summary>
        /// Sets the username 
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void button1_Click(object sender, RoutedEventArgs e)
        {
            username = usernamebox.Text;
            password = passwordbox.Password;
            // Credentials are passed on before the window closes, and the public fields also hold
            // them for the caller.
            Helper.Internet.SetCredentials(username, password);

            this.Close();
        }



    }
}
