/*
 * A user control with a title label that aligns itself to the top-left of its container; Show
 * places it by appending it to the given panel's children.
 */
using System.Windows.Controls;
using System.Windows;

namespace ChartSellaVik.GUI
{
    public partial class Menu : UserControl
    {
        public string Title
        {
            get { return TitleLabel.Content.ToString(); }
            set { TitleLabel.Content = value; }
        }

        public Menu()
        {
            this.InitializeComponent();

            this.HorizontalAlignment = HorizontalAlignment.Left;
            this.VerticalAlignment = VerticalAlignment.Top;
            }

        public virtual void Show(Panel fe)
        {
            fe.Children.Add(this);
        }


    }
}
