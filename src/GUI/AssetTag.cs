/*
 * Keeps one asset's chart as it was left: the candlestick chart, leftright, the row sizes and the
 * added chart elements. Visibility starts collapsed. StartLoading and StopLoading switch it and
 * notify listeners each time.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using ChartSellaVik.GUI.ChartElements;
using ChartSellaVik.Viz;

namespace ChartSellaVik.GUI
{
    /// <summary>
    /// What ChartBoard keeps in Asset.Tag for an asset: its chart as it was left.
    /// </summary>
    public class AssetTag : INotifyPropertyChanged
    {
        public CandleStick Main;
        public LeftRight leftright;
        public List<GridLength> ChartSizes;
        public List<ChartElement> ChartElements = new List<ChartElement>();

        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        private Visibility visibility = Visibility.Collapsed;
        public Visibility Visibility
        {
            get
            {
                return visibility;
            }
            set
            {
                visibility = value;
                // Raised on every set, even one to the same value. The empty default handler means
                // no null check is needed.
                PropertyChanged(this, new PropertyChangedEventArgs("Visibility"));
            }
        }

        public void StartLoading()
        {
            Visibility = Visibility.Visible;
        }

        public void StopLoading()
        {
            Visibility = Visibility.Collapsed;
        }
    }
}
