/*
 * Holds one line output of an indicator: its data source, display name, colour key and drawing
 * flags, all as public fields with defaults.
 */
using System;
using System.Windows;
using ChartSellaVik.Data.AI;
using ChartSellaVik.Viz;

namespace ChartSellaVik.Data.IndicatorInfo
{
    public class Line
    {
        public ILineSource Source;
        public String Name = "";
        public int ColorBindIndex = -1;
        public bool OscillateAroundZero;
        public bool doColor;

        public String Color = "Color1";
        public bool Fill;
        public bool CanChangeVisibility;
        public LineType Type;
        public Line()
        {
        }
    }
}
