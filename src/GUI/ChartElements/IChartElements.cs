using System;
using ChartSellaVik.Data;
using ChartSellaVik.Viz;

namespace ChartSellaVik.GUI.ChartElements
{
    /// <summary>
    /// A chart element the chart board can add, load, edit through its context menu and delete.
    /// </summary>
    public interface IChartElements
    {
        /// <summary>
        /// True when it goes on the price chart, false when it gets a chart of its own
        /// </summary>
        bool Overlay { get; }

        Func<ChartElement, int> delete { get; set; }

        void Load(Asset asset);

        Menu GetContextMenu();
    }
}
