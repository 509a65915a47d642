/*
 * A user control that exposes Fill, BorderBrush and CornerRadius as dependency properties, so they
 * can be set and bound from XAML. Fill and BorderBrush default to black and CornerRadius to 5.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ChartSellaVik.GUI
{
    /// <summary>
    /// Interaction logic for InnerGlowBackground.xaml
    /// </summary>
    public partial class InnerGlowBackground : UserControl
    {
        public static DependencyProperty FillProperty = DependencyProperty.Register("Fill", typeof(Brush), typeof(InnerGlowBackground), new UIPropertyMetadata(Brushes.Black));
        public Brush Fill { get { return (Brush)GetValue(FillProperty); } set { SetValue(FillProperty, value); } }
        
        public static DependencyProperty BorderBrushProperty = DependencyProperty.Register("BorderBrush", typeof(Brush), typeof(InnerGlowBackground), new UIPropertyMetadata(Brushes.Black));
        /// <summary>
        /// new hides the inherited BorderBrush and registers a separate property, so setting it
        /// through a base Control reference reaches the inherited one instead.
        /// </summary>
        public new Brush BorderBrush { get { return (Brush)GetValue(BorderBrushProperty); } set { SetValue(BorderBrushProperty, value); } }

        public static DependencyProperty CornerRadiusProperty = DependencyProperty.Register("CornerRadius", typeof(double), typeof(InnerGlowBackground), new UIPropertyMetadata(5.0));
        public double CornerRadius { get { return (double)GetValue(CornerRadiusProperty); } set { SetValue(CornerRadiusProperty, value); } }

        public InnerGlowBackground()
        {
            InitializeComponent();
        }
    }
}
