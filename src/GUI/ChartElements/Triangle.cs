/*
 * Gives the Viz triangle figure the chart element contract: it overlays the price chart and
 * ignores the asset passed to Load. It builds its edit menu once, then returns that same menu.
 */
using System;

namespace ChartSellaVik.GUI.ChartElements
{
    using Data;

    /// <summary>
    /// The triangle drawing tool.
    /// </summary>
    public class Triangle: Viz.Figures.Triangle, IChartElements
    {
        ControlMenu contextmenu;

        public bool Overlay
        {
            get { return true; }
        }

        public Func<Viz.ChartElement, int> delete { get; set; }

        public Triangle()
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
                contextmenu.Title = "Edit Triangle";
                // This call is handed delete as it stands now, on the first request only.
                contextmenu.AddBasicChartFigure(this, delete);
            }
            return contextmenu;
        }
    }
}
