/*
 * Chart-element wrapper for the Fibonacci drawing: it is always an overlay, loads nothing from the
 * asset, and offers an edit menu.
 */
using ChartSellaVik.Data;
using ChartSellaVik.Viz;
using System;

namespace ChartSellaVik.GUI.ChartElements
{
	public class FibLines : Viz.FibLines, IChartElements
	{
		public bool Overlay { get { return true; } }
		private ControlMenu contextmenu;


		public System.Func<Viz.ChartElement, int> delete { get; set; }
		public FibLines()
		{
		}


		public void Load(Data.Asset asset) { }

		public Menu GetContextMenu()
		{
			// Built on the first request and reused afterwards, keeping the delete callback that
			// was set at that time.
			if (contextmenu == null){
			contextmenu = new ControlMenu();
			contextmenu.Title = "Edit Fibonacci Lines";
			contextmenu.AddBasicChartFigure(this, delete);
			}

			return contextmenu;
		}
	}
}
