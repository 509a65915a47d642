/*
 * Wraps the Viz horizontal line as a chart element: it always sits on the price chart, and loading
 * an asset changes nothing. Its edit menu is made on the first request and kept after that.
 */
using System;

namespace ChartSellaVik.GUI.ChartElements
{
    using Data;

    /// <summary>
    /// The horizontal line drawing tool.
    /// </summary>
    public class HorizontalLine: Viz.HLine, IChartElements
    {
        ControlMenu contextmenu;

        public bool Overlay
        {
            get { return true; }
        }

        public Func<Viz.ChartElement, int> delete { get; set; }

        public HorizontalLine()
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
                contextmenu.Title = "Edit Horizontal Line";
                // The menu gets the delete callback as it stands at this first call.
                contextmenu.AddBasicChartFigure(this, delete);
            }
            return contextmenu;
        }
    }
}
