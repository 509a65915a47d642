/*
 * Draws an asset's OHLC prices as candles or as a line, with a context menu to edit how they look.
 * Load moves the subscription to the new asset's price-change event and builds a source that maps
 * the time, open, high, low and close arrays. Each data change is passed through the thread helper
 * before the chart redraws. The menu is built on the first request. After that, each request only
 * shows or hides the line-only and candle-only rows, following IsLine.
 */
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using ChartSellaVik.Viz;
using ChartSellaVik.Data;
using System.Windows.Media;
using System.Windows;

namespace ChartSellaVik.GUI.ChartElements
{
    public class CandleStick : Candlestick, IChartElements
    {
        private ControlMenu contextmenu;

        public bool Overlay
        {
            get
            {
                return true;
            }
        }

        public Func<ChartElement, int> delete
        {
            get;
            set;
        }

        public Asset Asset
        {
            get;
            set;
        }

        private OHLCSource<Asset, DateTime, double, double, double, double> source;

        public CandleStick()
        {
        }

        public CandleStick(Asset asset)
        {
            Load(asset);
        }

        //iChartElement
        public void Load(Asset asset)
        {
            // Unsubscribe from the previous asset first, so a reload does not leave the old price
            // series calling back into this element.
            if (Asset != null)
            {
                Asset.OHLC.DataChangedEvent -= iSourceChanged;
            }

            asset.OHLC.DataChangedEvent += iSourceChanged;

            // FromAsset assigns Asset, so Text must be set afterwards. Read any earlier,
            // Asset.Name would come from the previous asset, or Asset would be null on the first
            // load.
            FromAsset(asset);
            this.Text = Asset.Name;
        }

        private void FromAsset(Asset asset)
        {
            source = new OHLCSource<Asset, DateTime, double, double, double, double>(asset);
            source.GetXArray = y => y.OHLC.vTime;
            // Times become OLE Automation doubles, which gives the X axis numeric values.
            source.GetXValue = y => y.ToOADate();
            source.GetCloseArray = y => y.OHLC.vClose;
            source.GetCloseValue = y => y;
            source.GetOpenArray = y => y.OHLC.vOpen;
            source.GetOpenValue = y => y;
            source.GetHighArray = y => y.OHLC.vHigh;
            source.GetHighValue = y => y;
            source.GetLowArray = y => y.OHLC.vLow;
            source.GetLowValue = y => y;
            Asset = asset;
            DataSource = source;
        }

        /// <summary>
        /// Ensures the colour-picker handlers are attached only once, even if the loaded callback
        /// runs again.
        /// </summary>
        bool cmrunonce = true;

        /// <summary>
        /// Rows shown only in line mode. CandleStuff holds the rows shown only in candle mode, and
        /// the two Show methods swap them.
        /// </summary>
        List<System.Windows.UIElement> LineStuff = new List<System.Windows.UIElement>();
        List<System.Windows.UIElement> CandleStuff = new List<System.Windows.UIElement>();
        public Menu GetContextMenu()
        {
            // On the first call both row lists are still empty, so these loops do nothing while
            // contextmenu is null. The same toggle is repeated below, once the rows exist.
            if (IsLine)
            {
                ShowLineControls();
            }
            else
            {
                ShowCandleControls();
            }

            if (contextmenu == null)
            {
                contextmenu = new ControlMenu();
                contextmenu.Title = "Edit Prices";
                var vb = contextmenu.AddCheckBox("Visible", this.Visibility == System.Windows.Visibility.Visible);
                vb.Click += (a, b) =>
                {
                    // Unchecking uses Hidden rather than Collapsed, so the element keeps its
                    // layout space.
                    if (vb.IsChecked.Value)
                        Visibility = System.Windows.Visibility.Visible;
                    else
                        Visibility = System.Windows.Visibility.Hidden;
                    InvalidateVisual();
                };

                contextmenu.AddSeparator();
                var s = contextmenu.AddSlider("Thickness", 1, 10, 1);
                s.Value = Thickness;
                s.ValueChanged += (sender, e) =>
                {
                    // The cast truncates, so a slider value of 3.7 gives a thickness of 3.
                    Thickness = (int)s.Value;
                    InvalidateVisual();
                };

                LineStuff.Add(s);
                LineStuff.Add(contextmenu.AddSeparator());

                var st = contextmenu.AddColorPicker("Line Color");
             
                LineStuff.Add(st);
                LineStuff.Add(contextmenu.AddSeparator());

                var f = contextmenu.AddColorPicker("Fill");
                
                LineStuff.Add(f);

                CircleColorPicker uf = contextmenu.AddColorPicker("Up Color");
                CandleStuff.Add(uf);
                CandleStuff.Add(contextmenu.AddSeparator());

                CircleColorPicker df = contextmenu.AddColorPicker("Down Color");
                CandleStuff.Add(df);


                // The picker wiring waits until this element has loaded. The starting brushes are
                // pushed only once the menu itself has loaded, so the pickers open showing the
                // colours in use.
                Helper.ControlMethods.OnLoaded(this, () =>
                {
                    if (cmrunonce)
                    {
                        Helper.ControlMethods.OnLoaded(contextmenu, () =>
                        {
                            st.SetBrush(Stroke, false);
                            f.SetBrush(Fill, false);
                            uf.SetBrush(UpFill, false);
                            df.SetBrush(DownFill, false);
                        });

                        // Each picker writes its brush back to the matching property and redraws,
                        // so colour edits show at once.
                        st.ColorUpdated += () =>
                        {
                            Stroke = st.GetBrush();
                            InvalidateVisual();
                        };


                        f.ColorUpdated += () =>
                        {
                            Fill = f.GetBrush();
                            InvalidateVisual();
                        };

                        uf.ColorUpdated += () =>
                        {
                            UpFill = uf.GetBrush();
                            InvalidateVisual();
                        };

                        df.ColorUpdated += () =>
                        {
                            DownFill = df.GetBrush();
                            InvalidateVisual();
                        };



                        cmrunonce = false;
                    }
                });

                if (IsLine )
                {
                    ShowLineControls();
                }
                else
                {
                    ShowCandleControls();
                }
            }

            return contextmenu;
        }

        /// <summary>
        /// Shows the line rows and hides the candle rows. ShowCandleControls does the reverse. Both
        /// need contextmenu to be set before any row is added.
        /// </summary>
        private void ShowLineControls()
        {
            foreach (var c in LineStuff)
            {
                contextmenu.ShowRow(c);
            }

            foreach (var c in CandleStuff)
            {
                contextmenu.HideRow(c);
            }
        }

        private void ShowCandleControls()
        {
            foreach (var c in LineStuff)
            {
                contextmenu.HideRow(c);
            }

            foreach (var c in CandleStuff)
            {
                contextmenu.ShowRow(c);
            }
        }

        private void iSourceChanged(object sender)
        {
            // SourceChanged is run through ThreadManager.Dispatch for this control, not directly
            // on the thread that raised the data change.
            Helper.ThreadManager.Dispatch(this, () =>
                                        {
                                            Helper.Debug.WriteLine("Starting");
                                            SourceChanged();
                                        });
        }

    }
}
