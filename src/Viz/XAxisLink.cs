/*
 * Groups charts that share an x axis. The first chart added becomes MotherChart and later ones go
 * into a list, and every added chart's view gets a reference back to this link. Mirror asks only
 * the charts in that list, not MotherChart, to redraw.
 */
using System.Collections.Generic;
using System.Windows;

namespace ChartSellaVik.Viz
{
    public class XAxisLink
    {
        List<Chart> ChartList = new List<Chart>();
        public Chart MotherChart;

        public void Add(Chart chart)
        {
            if (MotherChart == null)
            {
                MotherChart = chart;
                chart.View.XAxisLink = this;
            }
            else
            {
                ChartList.Add(chart);
                chart.View.XAxisLink = this;
            }
        }

        public void Mirror()
        {
            foreach (Chart ch in ChartList)
                ch.InvalidateVisual();
        }
    }
}
