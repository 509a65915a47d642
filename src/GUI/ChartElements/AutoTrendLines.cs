/*
 * Draws automatic trend lines from the asset's swing points. Each swing high is linked to an
 * earlier, higher swing high as a falling resistance line, and each swing low to an earlier, lower
 * swing low as a rising support line. A line is kept only if no swing in between crosses it and
 * the latest swing is not far past it. Load clears old lines and calls Calculate, which builds
 * lines through CreateSupportAndResistance, keeps the four of each kind nearest the last close and
 * adds them to ParentChart; TotalDelete takes them off again.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ChartSellaVik.Viz;
using System.Windows.Media;
using System.Windows;
using ChartSellaVik.Data;
using System.Windows.Controls;
using ChartSellaVik.Helper;
using ChartSellaVik.Data.AI;
using ChartSellaVik.Data.Indicator;

namespace ChartSellaVik.GUI.ChartElements
{
    public class AutoTrendLines : ChartElementGroup, IChartElements
    {
        ControlMenu contextmenu;
        /// <summary>
        /// Holds every line added to the chart, while highBin and lowBin hold the same lines split
        /// into resistance and support, so pruning must remove from both.
        /// </summary>
        List<TrendLine> bin;
        List<TrendLine> highBin;
        List<TrendLine> lowBin;
        Swings swings;

        public bool Overlay { get { return true; } }

        public Func<ChartElement, int> delete { get; set; }
        public Asset Asset { get; set; }

        int sCount { get { return swings.X.Count; } }
        /// <summary>
        /// Passed to Swings only when the swing points are first built; a change after the first
        /// Calculate does not rebuild them.
        /// </summary>
        public int Strength = 5;

        public AutoTrendLines() { }
        public AutoTrendLines(Asset asset)
        {
            Load(asset);
        }
        public void Load(Asset asset)
        {
            var timer = Timer.Start;
            Asset = asset;
            Text = "Auto Trend Lines";
            Stroke = Brushes.Red;


            SetExtraText();

            // On a reload, lines from the previous Load are taken off the chart before the lists
            // are replaced.
            if (bin != null)
                TotalDelete();
            bin = new List<TrendLine>();
            highBin = new List<TrendLine>();
            lowBin = new List<TrendLine>();

            Calculate();

        }

        void Calculate()
        {
            // Swings are built only once, and later Loads reuse them.
            if (swings == null)
            {
                swings = new Swings(Asset, Strength);
            }

            // Walks from the second-to-last swing back to index 1, since each candidate needs a
            // previous swing to tell whether it is a high or a low.
            for (int i = sCount - 1 - 1; i >= 1; i--)
            {
                
                CreateSupportAndResistance(i);
               
            }

            var close = Asset.OHLC.Close(Asset.OHLC.Count - 1);
            var distances = new List<KeyValuePair<double, TrendLine>>();
            foreach (var tl in highBin)
            {
                distances.Add(new KeyValuePair<double, TrendLine>(Math.Abs(close - tl._End.Y), tl));
            }
            distances = distances.OrderBy(d => d.Key).ToList();

            // Distances are sorted ascending, so every resistance line after the four nearest the
            // last close is dropped; with four or fewer the loop does not run.
            for (int i = Math.Min(4, distances.Count); i < distances.Count; i++)
            {
                bin.Remove(distances[i].Value);
                highBin.Remove(distances[i].Value);
            }
             distances = new List<KeyValuePair<double, TrendLine>>();
            foreach (var tl in lowBin)
            {
                distances.Add(new KeyValuePair<double, TrendLine>(Math.Abs(close - tl._End.Y), tl));
            }
            distances = distances.OrderBy(d => d.Key).ToList();

            for (int i = Math.Min(4, distances.Count); i < distances.Count; i++)
            {
                bin.Remove(distances[i].Value);
                lowBin.Remove(distances[i].Value);
            }


            // Lines are added to the chart only here, after both kinds have been pruned.
            foreach (ChartElement ce in bin)
            {
                
                    ParentChart.Add(ce);


            }
        }


        void SetExtraText()
        {
            ExtraText = "";
        }

        

        public Menu GetContextMenu()
        {
            if (contextmenu == null)
            {
                contextmenu = new ControlMenu();

                contextmenu.Title = "Edit Auto Trend Lines";

                // Deleting takes every line off the chart and then hands this group to the delete
                // callback.
                contextmenu.AddDelete().Click += (a, b) => { TotalDelete(); delete(this); };
                var label = contextmenu.AddMiddle("");
                label.Width = 120;
                label.Height = 1;
            }
            return contextmenu;
        }
        /// <summary>
        /// For swing Index, scans earlier swings from nearest to oldest and makes at most one
        /// resistance and one support line. Because ypc and ync cannot both be true, only one of
        /// the two branches can fire for a given Index.
        /// </summary>
        private void CreateSupportAndResistance(int Index)
        {
            bool foundResistance = false;
            bool foundSupport = false;
            // A swing above its predecessor is treated as a high and one below as a low; a swing
            // equal to its predecessor counts as neither.
            bool ypc = swings.Y[Index] > swings.Y[Index - 1];
            bool ync = swings.Y[Index] < swings.Y[Index - 1];
            // check support and resistance
            for (int i = Index - 1; i >= 1; i--)
            {
                bool ypi = swings.Y[i] > swings.Y[i - 1];
                bool yni = swings.Y[i] < swings.Y[i - 1];


                if (!foundResistance)
                {
                    if (ypi)
                    {
                        if (ypc)
                        {
                            // Only a lower current high makes a line, so resistance lines slope
                            // down toward the present.
                            if (swings.Y[Index] < swings.Y[i])
                            {
                                double X1 = HideWeekend.Compress(swings.X[i]);
                                double X2 = HideWeekend.Compress(swings.X[Index]);

                                double Y1 = swings.Y[i];
                                double Y2 = swings.Y[Index];

                                // The slope is measured on the axis produced by
                                // HideWeekend.Compress, and every point tested against the line
                                // goes through the same compression.
                                double Slope = (Y2 - Y1) / (X2 - X1);
                                Func<double, double> line = x => Y1 + Slope * (x - X1);
                                bool success = true;
                                // Rejects the pair if any swing from i up to the one before Index
                                // lies above the line; continue then tries the next earlier swing.
                                for (int j = i; j < Index; j++)
                                {
                                    if (swings.Y[j] > line(HideWeekend.Compress(swings.X[j])))
                                    {
                                        success = false;
                                        break;
                                    }
                                }
                                if (!success) continue;

                                success = true;
                                // No swing from the one before Index to the one before the last
                                // may lie above the line either.
                                for (int j = Index - 1; j < sCount - 1; j++)
                                {

                                    if (swings.Y[j] > line(HideWeekend.Compress(swings.X[j])))
                                    {
                                        success = false;

                                    }
                                }
                                if (!success) continue;
                                success = true;
                                //extend the line
                                double last_percent_away = (line(HideWeekend.Compress(swings.X[sCount - 1])) - swings.Y[sCount - 1]) / swings.Y[sCount - 1];
                                if (last_percent_away < 0)
                                {
                                    if (last_percent_away <= -.01)
                                    {
                                        success = false;
                                    }
                                    else
                                    {
                                        X2 = HideWeekend.Compress(swings.X[sCount - 1]);
                                        Y2 = swings.Y[sCount - 1];
                                    }
                                }

                                if (!success) continue;

                                // The kept line runs from the earlier swing to the time of the
                                // newest bar, with its end height read from the line at that
                                // point.
                                X2 = HideWeekend.Compress(Asset.OHLC.Time(Asset.OHLC.Count - 1));

                                Y2 = line(X2);
                                var tl = new TrendLine() { Start = new Point(X1, Y1), End = new Point(X2, Y2), delete = this.delete };
                                tl.State = TrendLine.States.Line;
                                tl.Stroke = Brushes.Red;
                                tl.Thickness = 2;
                                bin.Add(tl);
                                highBin.Add(tl);
                                // Ends the resistance search for this Index, so each swing high
                                // gets only its nearest qualifying partner.
                                foundResistance = true;
                            }
                        }
                    }
                }
                if (!foundSupport)
                {
                    // look for support

                    if (yni)
                    {
                        if (ync)
                        {
                            // This mirrors the resistance case: only a higher current low makes a
                            // line, so support lines slope up, and no swing may dip below the
                            // line.
                            if (swings.Y[Index] > swings.Y[i])// if two lows are connected
                            {
                                double X1 = HideWeekend.Compress(swings.X[i]);
                                double X2 = HideWeekend.Compress(swings.X[Index]);

                                double Y1 = swings.Y[i];
                                double Y2 = swings.Y[Index];

                                double Slope = (Y2 - Y1) / (X2 - X1);
                                Func<double, double> line = x => Y1 + Slope * (x - X1);
                                //check that all lows higher
                                bool success = true;
                                for (int j = i; j < Index; j++)
                                {
                                    if (swings.Y[j] < line(HideWeekend.Compress(swings.X[j])))
                                    {
                                        success = false;
                                        break;
                                    }
                                }
                                if (!success) continue;

                                //check that it's currently above 
                                success = true;
                                // Unlike the resistance check, this one runs through the last
                                // swing.
                                for (int j = Index - 1; j < sCount; j++)
                                {

                                    if (swings.Y[j] < line(HideWeekend.Compress(swings.X[j])))
                                    {
                                        success = false;

                                    }
                                }
                                if (!success) continue;
                                success = true;
                                //extend the line
                                double last_percent_away = (swings.Y[sCount - 1] - line(HideWeekend.Compress(swings.X[sCount - 1]))) / swings.Y[sCount - 1];
                                if (last_percent_away < 0)
                                {
                                    if (last_percent_away <= -.01)
                                    {
                                        success = false;
                                    }
                                    else
                                    {
                                        X2 = HideWeekend.Compress(swings.X[sCount - 1]);
                                        Y2 = swings.Y[sCount - 1];
                                    }
                                }
                                
                                if (!success) continue;
                                X2 = HideWeekend.Compress(Asset.OHLC.Time(Asset.OHLC.Count - 1));

                                Y2 = line(X2);
                                var tl = new TrendLine() { Start = new Point(X1, Y1), End = new Point(X2, Y2), delete = this.delete };
                                tl.State = TrendLine.States.Line;
                                tl.Stroke = Brushes.Aqua;
                                tl.Thickness = 2;
                                bin.Add(tl);
                                lowBin.Add(tl);
                                foundSupport = true;
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Takes each element in bin off the chart and empties bin; highBin and lowBin keep their
        /// entries until Load replaces them.
        /// </summary>
        void TotalDelete()
        {
            foreach (ChartElement ce in bin)
            {
                
                    ParentChart.Remove(ce);
                

            }
            bin = new List<TrendLine>();
        }
    }
}
