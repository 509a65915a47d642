/*
 * Draws the chart's background grid. It puts a line along the top edge, vertical lines at calendar
 * boundaries suited to the visible time span, and horizontal lines at rounded price levels. Tick
 * positions are kept in chart coordinates in XTicks and YTicks and converted to screen points only
 * for drawing. OnRender fills both lists before invalidating the two axes, so the axes redraw
 * after the lists are refreshed.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Controls;
using System.Collections.Generic;
using ChartSellaVik.Data;
using ChartSellaVik.Helper;
using ChartSellaVik.GUI;
using System.Windows.Documents;
using Pen = System.Windows.Media.Pen;

namespace ChartSellaVik.Viz
{
    public class AxisGrid : FrameworkElement
    {
        #region properties

        public Chart ParentChart { get; set; }

        public static readonly DependencyProperty TickBrushProperty = DependencyProperty.Register("TickBrush", typeof(Brush), typeof(AxisGrid),
    new PropertyMetadata(new SolidColorBrush(Colors.White) { Opacity = .3 }));

        public Brush TickBrush
        {
            get { return (Brush)GetValue(TickBrushProperty); }
            set { SetValue(TickBrushProperty, value); }
        }

        public static readonly DependencyProperty TextBrushProperty = DependencyProperty.Register("TextBrush", typeof(Brush), typeof(AxisGrid),
    new PropertyMetadata(Brushes.White));

        public Brush TextBrush
        {
            get { return (Brush)GetValue(TextBrushProperty); }
            set { SetValue(TextBrushProperty, value); }
        }

        public List<double> XTicks { get; private set; }
        public double[] YTicks { get; private set; }

        #endregion

        public AxisGrid()
        {
            // Aliased edges keep the one-pixel grid lines sharp instead of spreading them across
            // two pixels.
            SetValue(RenderOptions.EdgeModeProperty, EdgeMode.Aliased);
        }

        private void DrawXMajorTick(double X, DrawingContext dc)
        {
            Point p0 = new Point(X, 0);
            // Only the screen x is used and the line spans the canvas height. XTicks stores the
            // unconverted chart x.
            p0 = ParentChart.View.PointToScreen(p0);

            Pen p = new Pen(TickBrush, 1);
            p.Freeze();
            dc.DrawLine(p, new Point(p0.X, 0), new Point(p0.X, ParentChart.Canvas.ActualHeight));
            XTicks.Add(X);
        }

        private void DrawXTicks(DrawingContext dc)
        {
            try
            {
                TimeSpan span = 
                    HideWeekend.ExpandToDateTime(ParentChart.Window.Right) - 
                    HideWeekend.ExpandToDateTime(ParentChart.Window.Left);

                // How many of each unit the span covers, from seconds to decades. The position of
                // the chosen entry decides which branch below runs.
                double[] possibleMajor = new double[] 
                { 
                    span.TotalSeconds,
                    span.TotalMinutes, 
                    span.TotalHours, 
                    span.TotalDays, 
                    span.TotalDays / 7,
                    span.TotalDays / 30,
                    span.TotalDays / 60,
                    span.TotalDays / 182,
                    span.TotalDays / 365,
                    span.TotalDays / 365 / 10
                };

                double
                    pixelsPerLabel = ParentChart.XAxis.AverageLabelWidth(),
                    labelsCanFit = Math.Round(ParentChart.Canvas.ActualWidth / pixelsPerLabel),
                    minError = double.MaxValue;
                int index = 0;
                // Picks the unit whose count is nearest to the number of labels that fit. Example:
                // 800 pixels at 80 per label fit 10 labels. A 300-day span gives 300 days, about
                // 43 weeks, 10 months and 5 two-month steps, so months (index 5) win with an error
                // of 0.
                for (int i = 0; i < possibleMajor.Length; i++)
                {
                    double error = Math.Abs(labelsCanFit - possibleMajor[i]);
                    if (error < minError)
                    {
                        minError = error;
                        index = i;
                    }
                }

                // Number of labels to fit is too large (> 100 per screen). Not good.
                if (minError > 100)
                {
                    // Leaves before XTicks is replaced, so the previous tick list stays.
                    return;
                }


                // Indexes 0 to 2 (seconds, minutes, hours) match no branch below, so this list
                // stays empty.
                XTicks = new List<double>();
                // Do index.
                DateTime
                    startN = HideWeekend.ExpandToDateTime(ParentChart.Window.Left),
                    endN = HideWeekend.ExpandToDateTime(ParentChart.Window.Right), currentN;
                if (index == 3) // Days.
                {
                    // Midnight of the day after the left edge, then every day until the right
                    // edge.
                    startN = new DateTime(startN.Year, startN.Month, startN.Day);
                    startN = startN.AddDays(1);

                    for (currentN = startN; currentN < endN; currentN = currentN.AddDays(1))
                    {
                        DrawXMajorTick(HideWeekend.Compress(currentN), dc);
                    }
                }
                else if (index == 4) // Weeks.
                {
                    startN = new DateTime(startN.Year, startN.Month, startN.Day);
                    // Starts from the day after the left edge and advances to the first Monday.
                    startN = startN.AddDays(1);

                    // Number on Monday.
                    for (; startN.DayOfWeek != DayOfWeek.Monday; startN = startN.AddDays(1))
                    { }

                    for (currentN = startN; currentN < endN; currentN = currentN.AddDays(7))
                    {
                        DrawXMajorTick(HideWeekend.CompressUp(currentN), dc);
                    }
                }
                else if (index == 5) // Months.
                {
                    startN = new DateTime(startN.Year, startN.Month, 1);
                    startN = startN.AddMonths(1);

                    for (currentN = startN; currentN < endN; currentN = currentN.AddMonths(1))
                    {
                        DrawXMajorTick(HideWeekend.CompressUp(currentN), dc);
                    }
                }
                else if (index == 6) // 2 Months.
                {
                    startN = new DateTime(startN.Year, startN.Month, 1);
                    // Steps two months on from the left edge's month, so these ticks follow that
                    // month's parity rather than fixed months.
                    startN = startN.AddMonths(2);

                    for (currentN = startN; currentN < endN; currentN = currentN.AddMonths(2))
                    {
                        DrawXMajorTick(HideWeekend.CompressUp(currentN), dc);
                    }
                }
                else if (index == 7) // Semi annual.
                {
                    startN = new DateTime(startN.Year, 1, 1);
                    // Starts on the first day of the seventh month of the left edge's year and
                    // continues every six months.
                    startN = startN.AddMonths(6);

                    for (currentN = startN; currentN < endN; currentN = currentN.AddMonths(6))
                    {
                        DrawXMajorTick(HideWeekend.CompressUp(currentN), dc);
                    }
                }
                else if (index == 8) // Annual.
                {
                    startN = new DateTime(startN.Year, 1, 1);
                    startN = startN.AddYears(1);

                    for (currentN = startN; currentN < endN; currentN = currentN.AddYears(1))
                    {
                        DrawXMajorTick(HideWeekend.CompressUp(currentN), dc);
                    }
                }
                else if (index == 9) // Decade.
                {
                    // Rounds the year to the nearest multiple of ten using Math.Round's default
                    // to-even rule. A year ending in 5 goes to whichever neighbour has an even
                    // tens count. If the result lands before the left edge, it moves ten years on.
                    startN =
                        new DateTime((int)(Math.Round(startN.Year / 10.0) * 10), 1, 1);
                    if (startN < HideWeekend.ExpandToDateTime( ParentChart.Window.Left))
                    {
                        startN = startN.AddYears(10);
                    }

                    for (currentN = startN; currentN < endN; currentN = currentN.AddYears(10))
                    {
                        DrawXMajorTick(HideWeekend.CompressUp(currentN), dc);
                    }
                }

            }
            catch (Exception) { }
        }

        private void DrawYTicks(DrawingContext dc)
        {
            // About one grid line per 30 pixels: a 300-pixel canvas asks for 10.
            double nYTicks = Math.Round(ParentChart.Canvas.ActualHeight / 30);
            YTicks = loose_label(ParentChart.Window.Top, 
                                    ParentChart.Window.Bottom, 
                                    nYTicks);

            for (int i = 0; i < YTicks.Length; i++)
            {
                Point p0 = new Point(0, YTicks[i]);
                p0 = ParentChart.View.PointToScreen(p0);
                dc.DrawLine(new Pen(TickBrush, 1), new Point(0, p0.Y), new Point(ParentChart.Canvas.ActualWidth, p0.Y));
            }
        }

        protected override void OnRender(DrawingContext dc)
        {
            Pen p = new Pen(TickBrush, 1);
            p.Freeze();
            // Top border line, drawn one pixel down.
            dc.DrawLine(p, new Point(0, 1), new Point(ParentChart.Canvas.ActualWidth, 1));

            DrawXTicks(dc);
            DrawYTicks(dc);
            ParentChart.XAxis.InvalidateVisual();
            ParentChart.YAxis.InvalidateVisual();
        }

        private double [] loose_label(double min, double max, double nYTicks)
        {
            // Rounds the range to a 1, 2 or 5 pattern, picks a rounded spacing for the requested
            // count, and widens the bounds to multiples of that spacing. Example: min 12, max 87
            // and 10 ticks give a range of 75 that becomes 100. The spacing 100/9, about 11.1,
            // rounds to 10, so the bounds are 10 and 90, giving nine values.
            double range = nicenum(max - min, false);
            double d = nicenum(range / (nYTicks - 1), true);
            double graphmin = Math.Floor(min / d) * d;
            double graphmax = Math.Ceiling(max/d) * d;

            List<double> lst = new List<double>();
            // The half-step slack keeps graphmax from being lost to floating-point drift in the
            // repeated additions.
            for (double x = graphmin; x <= graphmax + .5 * d; x += d)
            {
                lst.Add(x);
            }

            return lst.ToArray();
        }

        private double nicenum(double x, bool round)
        {
            // For positive x, splits it into f times 10^expv with f in [1, 10).
            int expv = (int)Math.Floor(Math.Log10(x));
            double f = x / Math.Pow(10, expv);
            double nf;
            // Round mode picks the nearest of 1, 2, 5 or 10, so 11.1 gives f 1.11 and then 10. The
            // other mode takes the smallest of these not below f, so 75 gives f 7.5 and then 100.
            if (round)
            {
                if (f < 1.5)
                {
                    nf = 1;
                }
                else if (f < 3)
                {
                    nf = 2;
                }
                else if (f < 7)
                {
                    nf = 5;
                }
                else
                {
                    nf = 10;
                }
            }
            else
            {
                if (f <= 1)
                {
                    nf = 1;
                }
                else if (f <= 2)
                {
                    nf = 2;
                }
                else if (f <= 5)
                {
                    nf = 5;
                }
                else
                {
                    nf = 10;
                }
            }
            return nf * Math.Pow(10, expv);
        }
    }
}
