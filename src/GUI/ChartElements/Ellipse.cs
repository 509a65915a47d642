/*
 * Wraps the library ellipse figure as a chart element that always overlays the main chart and
 * supplies a lazily built editing menu.
 */
using System;

namespace ChartSellaVik.GUI.ChartElements
{
    using Data;
    using Viz;
    using Viz.Figures;

    [Serializable]
    public class Ellipse: Viz.Figures.Ellipse, IChartElements
    {
        ControlMenu contextmenu;

        public bool Overlay
        {
            get { return true; }
        }

        public Func<Viz.ChartElement, int> delete { get; set; }

        public Ellipse()
        {
        }

        public void Load(Asset asset)
        {
        }

        public Menu GetContextMenu()
        {
            // The menu is built once and then reused, and delete is passed by its current value,
            // so assigning delete afterwards does not change the menu.
            if (contextmenu == null)
            {
                contextmenu = new ControlMenu();
                contextmenu.Title = "Edit Ellipse";
                contextmenu.AddBasicChartFigure(this, delete);
            }
            return contextmenu;
        }
    }
}
