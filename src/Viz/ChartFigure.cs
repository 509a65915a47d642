/*
 * Base for drawn figures. It adds a fill brush and abstract click and mouse-move handlers to
 * ChartElement, and defaults to a DodgerBlue stroke and a blue fill at alpha 50 of 255.
 */
using System.Windows;
using System.Windows.Controls;

namespace ChartSellaVik.Viz
{
    public abstract class ChartFigure : ChartElement
    {
        #region properties

        public bool DoFill { get; set; }

        /// <summary>
        /// Registered with AffectsRender, so setting Fill re-renders the figure. DoFill is a plain
        /// property and has no such effect.
        /// </summary>
        public static readonly DependencyProperty FillProperty =
            DependencyProperty.Register("Fill", typeof(System.Windows.Media.Brush), typeof(ChartFigure),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.AffectsRender));

        public System.Windows.Media.Brush Fill
        {
            get { return (System.Windows.Media.Brush)GetValue(FillProperty); }
            set { SetValue(FillProperty, value); }
        }

        #endregion

        #region Constructors

        protected ChartFigure()
        {
            Stroke = System.Windows.Media.Brushes.DodgerBlue;
            Fill = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromArgb(50, 30, 144, 255));
        }

        #endregion

        #region event handling

        public abstract void Click();
        public abstract void MouseMove(object sender, System.Windows.Input.MouseEventArgs e);

        #endregion

    }
}
