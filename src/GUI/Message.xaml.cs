/*
 * A modal message window. Each constructor that takes text fills the title label and text box,
 * then shows itself with ShowDialog, so creating one blocks until the user closes it. The static
 * helpers just construct one, and the DisplaySafe overloads do so on a given object's dispatcher.
 */
using System;
using System.Windows;
using System.Windows.Controls;

namespace ChartSellaVik.GUI
{
    /// <summary>
    /// Interaction logic for Message.xaml
    /// </summary>
    public partial class Message : Window
    {

        public Message()
        {
            InitializeComponent();
        }
        public Message(string Text)
            : this()
        {
            TitleLabel.Content = "Message";
            // MessageBox is the named element from the XAML with a Text property, not the
            // System.Windows dialog class.
            MessageBox.Text = Text;

            // Any exception from ShowDialog is swallowed, so callers get no sign that the window
            // failed to open.
            try
            {
                ShowDialog();
            }
            catch { }
        }
        public Message(string Text, string Title)
            : this()
        {
            TitleLabel.Content = Title;
            MessageBox.Text = Text;
            try
            {
                ShowDialog();
            }
            catch { }
        }
        public static void Error(string Text)
        {
            new Message(Text, "Error");
        }
        public static void Display(string Text)
        {
            new Message(Text);
        }
        public static void Display(string Text, string Title)
        {
            new Message(Text, Title);
        }
        public static void DisplaySafe(System.Windows.Threading.DispatcherObject o, string Text)
        {
            // Invoke waits until the dialog is closed, because the constructor blocks inside
            // ShowDialog.
            o.Dispatcher.Invoke(new Action(() => { new Message(Text); }));
        }
        public static void DisplaySafe(System.Windows.Threading.DispatcherObject o, string Text, string Title)
        {
            o.Dispatcher.Invoke(new Action(() => { new Message(Text, Title); }));
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
