using System.Windows;
using System.Windows.Controls;

namespace ChartSellaVik.Viz
{
    public abstract class ChartFigure : ChartElement
    {
        #region properties

        public bool DoFill { get; set; }

        #endregion

        #region Constructors

        protected ChartFigure()
        {
        }

        #endregion

        #region event handling

        public abstract void Click();
        public abstract void MouseMove(object sender, System.Windows.Input.MouseEventArgs e);

        #endregion

    }
}
