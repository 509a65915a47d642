using System.Windows.Controls;

namespace ChartSellaVik.GUI
{
    /// <summary>
    /// Interaction logic for Loading.xaml
    /// </summary>
    public partial class Loading : UserControl
    {
        /// <summary>
        /// Builds the control from Loading.xaml and does nothing else.
        /// </summary>
        public Loading()
        {
            InitializeComponent();
        }
    }
}
