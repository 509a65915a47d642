/*
 * A chart rectangle figure that always draws over the price pane and offers an edit menu. Load
 * does nothing because the shape holds no asset data.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using ChartSellaVik.Viz;
using ChartSellaVik.Viz.Figures;
using ChartSellaVik.Data;
using ChartSellaVik.Data.Indicator;

namespace ChartSellaVik.GUI.ChartElements
{
    public class Rectangle : ChartSellaVik.Viz.Figures.Rectangle, IChartElements
    {
        private ControlMenu contextmenu;
        public bool Overlay
        {
            get { return true; }
        }
        public Func<ChartElement, int> delete { get; set; }

        public Rectangle() : base() { }

        public void Load(Asset asset)
        {
        }
        public Menu GetContextMenu()
        {
            // The menu is built on the first request and then reused. The delete callback is read
            // only at that moment, so it must be assigned before the first call.
            if (contextmenu == null)
            {
                contextmenu = new ControlMenu();
                contextmenu.Title = "Edit Rectangle";
                contextmenu.AddBasicChartFigure(this, delete);
            }
            return contextmenu;
        }
        
    }
    
}
