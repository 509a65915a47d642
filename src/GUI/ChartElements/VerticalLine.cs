/*
 * Makes the Viz vertical line a chart element: Overlay is always true and Load does nothing.
 * GetContextMenu creates the edit menu once and hands back the same object afterwards.
 */
using System;

namespace ChartSellaVik.GUI.ChartElements
{
    using Data;

    /// <summary>
    /// The vertical line drawing tool.
    /// </summary>
    public class VerticalLine: Viz.VLine, IChartElements
    {
        ControlMenu contextmenu;

        public bool Overlay
        {
            get { return true; }
        }

        public Func<Viz.ChartElement, int> delete { get; set; }

        public VerticalLine()
        {
        }

        public void Load(Asset asset)
        {
        }

        public Menu GetContextMenu()
        {
            if (contextmenu == null)
            {
                contextmenu = new ControlMenu();
                contextmenu.Title = "Edit Vertical Line";
                // AddBasicChartFigure receives this figure and the delete callback that is current
                // at the first request, and the menu is not rebuilt afterwards.
                contextmenu.AddBasicChartFigure(this, delete);
            }
            return contextmenu;
        }
    }
}
