/*
 * Empty placeholder control that marks the drop slot while an asset preview box is dragged in the
 * bin.
 */
using System.Windows;
using System.Windows.Controls;
using ChartSellaVik.Data;

namespace ChartSellaVik.GUI
{
    /// <summary>
    /// Interaction logic for AssetPreviewBoxFiller.xaml
    /// </summary>
    public partial class AssetPreviewBoxFiller : UserControl
    {
        public AssetPreviewBoxFiller()
        {
            InitializeComponent();
        }
    }

}
