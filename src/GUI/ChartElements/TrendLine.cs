/*
 * A chart trend line that always draws as an overlay. It builds its edit menu on the first request
 * and reuses it afterwards; the menu's remove entry calls the delete callback set by the owner.
 */
using ChartSellaVik.Data;
using ChartSellaVik.Viz;
using System;

namespace ChartSellaVik.GUI.ChartElements
{
  public class TrendLine : global::ChartSellaVik.Viz.TrendLine, IChartElements
  {
    private ControlMenu contextmenu;
    public bool Overlay
    {
      get { return true; }
    }
    public Func<ChartElement, int> delete { get; set; }

    public TrendLine()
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
        contextmenu.Title = "Edit Trend Line";

        contextmenu.AddBasicChartFigure(this, delete);
      }

      return contextmenu;
    }
  }
}
