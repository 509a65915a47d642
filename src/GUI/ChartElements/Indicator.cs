/*
 * Wraps a data-layer indicator as a group of chart visuals and builds the edit menu for it. Load
 * detaches from the previous asset's OHLC change event, loads the indicator on the new asset and
 * subscribes again. It then creates one Line per line component, area fills that point into those
 * lines by index, and an optional candlestick. The group's Stroke is bound to the main line or to
 * the candlestick. GetContextMenu builds a ControlMenu once per Load, and its handlers write
 * parameter values back, recalculate and redraw. AutoTrendLines2 also places separate TrendLine
 * elements on the parent chart and tracks them so it can remove them on reload or destroy.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using ChartSellaVik.Data;
using ChartSellaVik.Viz;
using System.Windows.Controls;
using ChartSellaVik.Helper;
using ChartSellaVik.Data.Indicator;
using System.Windows.Media;
using System.Windows.Data;

namespace ChartSellaVik.GUI.ChartElements
{
    /// <summary>
    /// Chart-side counterpart of a Data.Indicator.Indicator: the constructor only stores it and
    /// copies its ShortName into Text, and every visual is created later by Load.
    /// </summary>
    public class Indicator : ChartElementGroup, IChartElements
    {
        /// <summary>
        /// Set once in the constructor and never replaced; Load and every menu handler read its
        /// Info, and Calculate is run on it after each edit.
        /// </summary>
        public Data.Indicator.Indicator indicator;

        /// <summary>
        /// Cached menu, built on the first GetContextMenu call after each Load; Load nulls it so
        /// the next request rebuilds against the new Lines and areas.
        /// </summary>
        private ControlMenu contextmenu;
        /// <summary>
        /// Assigned only when the indicator has a CandleComponent; the candle section of
        /// GetContextMenu dereferences it under the same condition.
        /// </summary>
        private Candlestick candlestick;

        /// <summary>
        /// Menu rows that apply only in line mode or only in candle mode, switched by
        /// ShowLineControls and ShowCandleControls; each stays null when its section was not built.
        /// </summary>
        private List<UIElement> LineStuff;
        private List<UIElement> CandleStuff;

        /// <summary>
        /// Kept index-aligned with their Info arrays: Lines[i] belongs to LineComponent[i],
        /// areas[i] to AreaComponent[i] and areastinglecolors[i] to AreaSingleColorComponent[i].
        /// The menu loops rely on this alignment.
        /// </summary>
        private List<Line> Lines = new List<Line>();
        private List<Area> areas = new List<Area>();
        private List<AreaSingleColor> areastinglecolors = new List<AreaSingleColor>();
        
        /// <summary>
        /// Reads straight through to the indicator's Info, so it reflects whatever the data layer
        /// reports.
        /// </summary>
        public bool Overlay
        {
			get { return indicator.Info.Overlay; }
        }

        /// <summary>
        /// Callback that removes this element, called with this element as its argument by the
        /// menu's delete button. AutoTrendLines2 also hands it to each trend line, and it must be
        /// assigned before the button is clicked.
        /// </summary>
        public Func<ChartElement, int> delete { get; set; }

        public Indicator(Data.Indicator.Indicator _indicator)
        {
            indicator = _indicator;
            Text = indicator.Info.ShortName;
        }

        /// <summary>
        /// Rebuilds every visual from scratch, so calling it again with another asset replaces the
        /// old lines, areas and candlestick rather than adding to them.
        /// </summary>
        public virtual void Load(Asset asset)
        {
            // The element lists and the cached menu are reset together, because the menu's
            // handlers capture the old line and area objects.
            Clear();
            Lines.Clear();
            areas.Clear();
            areastinglecolors.Clear();
            contextmenu = null;
			// Unhooks the previous asset so its data changes no longer trigger recalculation here;
			// on the first load Asset is still null and this is skipped.
			if (indicator != null && indicator.Asset != null) 
			{
				indicator.Asset.OHLC.DataChangedEvent -= iSourceChanged;
			}
			
			indicator.Load(asset);
			// Subscribes to the Asset that the indicator holds after loading, so the hookup
			// follows the indicator's own view of the asset.
			indicator.Asset.OHLC.DataChangedEvent += iSourceChanged;

            SetExtraText();

            if (indicator.Info.LineComponent != null)
            {
                // First pass: one Line per component, with its colour set through a resource
                // reference keyed by line.Color so a change of theme resource restyles it.
                for (int i = 0; i < indicator.Info.LineComponent.Length; i++)
                {
                    Data.IndicatorInfo.Line line = indicator.Info.LineComponent[i];
                    Line lineobject = new Line();
                    lineobject.DataSource = line.Source;
                    lineobject.SetResourceReference(Viz.ChartElement.StrokeProperty, line.Color);
                    lineobject.FillToZero = line.OscillateAroundZero;
                    // Unknown line types fall back to a plain line.
                    switch (line.Type)
                    {
						case Data.IndicatorInfo.LineType.Line: lineobject.Style = Line.Styles.Line; break;
						case Data.IndicatorInfo.LineType.Dots: lineobject.Style = Line.Styles.Dots; break;
						case Data.IndicatorInfo.LineType.Bar: lineobject.Style = Line.Styles.Bars; break;
						default: lineobject.Style = Line.Styles.Line; break;
                    }
					
					// Adding to Lines in the same order as LineComponent keeps Lines[i] matched to
					// component i, which area indices, MainLineIndex and ColorBindIndex all depend
					// on.
					Add(lineobject);
					Lines.Add(lineobject);
                }

                if (indicator.Info.LineComponent.Length > 0)
                {
                    // The group's own Stroke follows the main line, so MainLineIndex must be a
                    // valid index whenever at least one line exists.
                    SetBinding(StrokeProperty, new Binding("Stroke")
                    {
                        Source = Lines[indicator.Info.MainLineIndex]
                    });
                }

                // Done as a second pass because ColorBindIndex may name a line that comes later in
                // the array, and that line exists only once the first loop has finished.
                for (int i = 0; i < indicator.Info.LineComponent.Length; i++)
                {
                    Data.IndicatorInfo.Line line = indicator.Info.LineComponent[i];
                    Line lineobject = Lines[i];

                    if (!line.doColor && line.ColorBindIndex != -1)
                    {
                        lineobject.SetBinding(Viz.ChartElement.StrokeProperty, new Binding("Stroke")
                        {
                            Source = Lines[line.ColorBindIndex]
                        });
                    }

                }
            }

            if (indicator.Info.AreaComponent != null)
            {
                // Each area fill is built from two existing lines, so HighIndex and LowIndex must
                // be valid indices into Lines; an area component therefore needs line components.
                for (int i = 0; i < indicator.Info.AreaComponent.Length; i++)
                {
                    Data.IndicatorInfo.Area a = indicator.Info.AreaComponent[i];
                    Viz.Area area = new Viz.Area();
                    area.HighLine = Lines[a.HighIndex];
                    area.LowLine = Lines[a.LowIndex];

                    // Inserted at index 0, ahead of all the lines in the group's element order;
                    // each later area goes before the earlier ones, so the last area ends up
                    // first.
                    Insert(0, area);

                    areas.Add(area);
                }
            }
            
			if (indicator.Info.AreaSingleColorComponent != null)
            {
                // Same scheme as the two-colour areas, but the fill uses a single colour.
                for (int i = 0; i < indicator.Info.AreaSingleColorComponent.Length; i++)
                {
                    Data.IndicatorInfo.AreaSingleColor a = indicator.Info.AreaSingleColorComponent[i];
                    Viz.AreaSingleColor area = new Viz.AreaSingleColor();
                    area.HighLine = Lines[a.HighIndex];
                    area.LowLine = Lines[a.LowIndex];

                    Insert(0, area);

                    areastinglecolors.Add(area);
                }
            }

            // A candlestick is built only when the indicator defines one. An empty colour key
            // leaves that candlestick property at its default.
            if (indicator.Info.CandleComponent != null)
            {
                Data.IndicatorInfo.Candle candle = indicator.Info.CandleComponent;
                Viz.Candlestick c = new Candlestick();
                c.DataSource = candle.Source;
                c.IsLine = candle.ShowAsLine;
                if (candle.UpColor != "")
                {
                    c.SetResourceReference(Candlestick.UpFillProperty, candle.UpColor);
                }
                if (candle.DownColor != "")
                {
                    c.SetResourceReference(Candlestick.DownFillProperty, candle.DownColor);
                }
                if (candle.OutlineColor != "")
                {
                    c.SetResourceReference(Candlestick.OutlineProperty, candle.OutlineColor);
                }
                // Choosing the group's stroke source: with StrokeColor set, the group follows the
                // candlestick's Stroke; otherwise, with UpColor set, it follows UpFill. Either
                // binding replaces the main-line binding made earlier. With neither key set, any
                // earlier binding stays in place.
                if (candle.StrokeColor != "")
                {
                    c.SetResourceReference(StrokeProperty, candle.StrokeColor);
                    SetBinding(StrokeProperty, new Binding("Stroke")
                    {
                        Source = c
                    });
                }
                else if (candle.UpColor != "")
                {
                    SetBinding(StrokeProperty, new Binding("UpFill")
                    {
                        Source = c
                    });
                }

                candlestick = c;
                Add(c);

                // For candle indicators the header text comes from the candlestick's
                // MouseInfoText, which is why SetExtraText leaves ExtraText alone when a
                // CandleComponent exists.
                SetBinding(ExtraTextProperty, new Binding("MouseInfoText")
                {
                    Source = c
                });
            }
        }

        /// <summary>
        /// Recomputes the header text from Info after Load and after every parameter edit. It is
        /// skipped for candle indicators so their binding to MouseInfoText is not overwritten.
        /// </summary>
        public void SetExtraText()
        {
            if (indicator.Info.CandleComponent == null)
            {
                ExtraText = indicator.Info.GetExtraText();
            }
        }

        /// <summary>
        /// Set when the menu is built and kept for subclasses.
        /// </summary>
        protected Button DeleteButton;
        /// <summary>
        /// Builds the menu lazily and in a fixed row order: delete, text outputs, numeric
        /// parameters, boolean parameters, line visibility, thickness, line colours and fills, area
        /// fills, single-colour fills and candle controls. Later calls return the cached instance
        /// until the next Load.
        /// </summary>
        public virtual Menu GetContextMenu()
        {
            if (contextmenu == null)
            {
                contextmenu = new ControlMenu();
                contextmenu.Title = "Edit " + indicator.Info.ShortName;
                DeleteButton = contextmenu.AddDelete();
                DeleteButton.Click += new RoutedEventHandler(
                    delegate(object a, RoutedEventArgs b)
                    {
                        delete(this);
                    }
                );

                // One label per text output, bound to that output's Value so the label updates on
                // its own whenever the indicator changes it.
                if (indicator.Info.TextOutput != null)
                {
                    for (int i = 0; i < indicator.Info.TextOutput.Length; i++)
                    {
                        contextmenu.AddSeparator();
                        System.Windows.Controls.Label textOutput = contextmenu.AddLabel(indicator.Info.TextOutput[i].Name);
                        textOutput.SetBinding(ContentControl.ContentProperty, new Binding("Value")
                        {
                            Source = indicator.Info.TextOutput[i]
                        });
                    }
                }

                if (indicator.Info.NumParam != null)
                {
                    // Only editable parameters get a slider, and its Tag holds the parameter
                    // object so the handler can write the new value back.
                    foreach (Data.IndicatorInfo.NumParam param in indicator.Info.NumParam)
                    {
                        if (param.Editable)
                        {
                            contextmenu.AddSeparator();
                            Slider slider = contextmenu.AddSlider(param.Name, param.Min, param.Max, param.Increment);
                            slider.Value = param.Value;
                            slider.Tag = param;
                            slider.ValueChanged += new RoutedPropertyChangedEventHandler<double>(
                                delegate(object sender, RoutedPropertyChangedEventArgs<double> e)
                                {
                                    (((Slider)sender).Tag as Data.IndicatorInfo.NumParam).Value = ((Slider)sender).Value;
                                    // Order matters: the parameter is written first, then the
                                    // indicator recalculates, then SourceChanged(false) refreshes
                                    // this element, the parent chart redraws and the header text
                                    // is rebuilt. ParentChart must be set by then.
                                    indicator.Calculate();
                                    SourceChanged(false);
                                    ParentChart.InvalidateVisual();
                                    SetExtraText();
                                }
                            );
                        }
                    }
                }
                if (indicator.Info.BoolParam != null)
                {
                    // Boolean parameters follow the same write, recalculate and redraw sequence as
                    // the numeric sliders above.
                    foreach (Data.IndicatorInfo.BoolParam param in indicator.Info.BoolParam)
                    {
                        if (param.Editable)
                        {
                            contextmenu.AddSeparator();
                            CheckBox checkbox = contextmenu.AddCheckBox(param.Name, param.Value);
                            checkbox.Tag = param;
                            checkbox.Click += new RoutedEventHandler(
                                delegate(object sender, RoutedEventArgs e)
                                {
                                    (((CheckBox)sender).Tag as Data.IndicatorInfo.BoolParam).Value = ((CheckBox)sender).IsChecked.Value;
                                    indicator.Calculate();
                                    SourceChanged(false);
                                    ParentChart.InvalidateVisual();
                                    SetExtraText();
                                }
                            );
                        }
                    }
                }

                if (indicator.Info.LineComponent != null)
                {
                    // lineobject and checkbox are declared inside the loop, so each closure
                    // captures its own line rather than the last one.
                    for (int i = 0; i < indicator.Info.LineComponent.Length; i++)
                    {
                        Data.IndicatorInfo.Line line = indicator.Info.LineComponent[i];
                        Line lineobject = Lines[i];

                        if (line.CanChangeVisibility)
                        {
                            contextmenu.AddSeparator();
                            var checkbox = contextmenu.AddCheckBox(line.Name + " Visible", true);
                            checkbox.Click += new RoutedEventHandler(
                                delegate(object a, RoutedEventArgs b)
                                {
                                    Debug.WriteLine(checkbox.IsChecked.Value);
                                    // A cleared box collapses the line; every line starts visible,
                                    // matching the checkbox's initial true.
                                    if (checkbox.IsChecked.Value)
                                    {
                                        lineobject.Visibility = Visibility.Visible;
                                    }
                                    else
                                    {
                                        lineobject.Visibility = Visibility.Collapsed;
                                    }

                                    this.InvalidateVisual();
                                }
                            );
                        }
                    }
                }

                if (indicator.Info.doThickness && indicator.Info.LineComponent != null && indicator.Info.LineComponent.Length > 0)
                {
                    contextmenu.AddSeparator();
                    Slider slider = contextmenu.AddSlider("Thickness", 1, 10, 1);
                    slider.Value = Math.Max(Lines[indicator.Info.MainLineIndex].Thickness, 1);
                    slider.ValueChanged += new RoutedPropertyChangedEventHandler<double>(
                        delegate(object sender, RoutedPropertyChangedEventArgs<double> e)
                        {
                            foreach (Line l in Lines)
                            {
                                l.Thickness = (int)slider.Value;
                            }
                            this.InvalidateVisual();
                        }
                    );
                }

                if (indicator.Info.LineComponent != null)
                {
                    for (int i = 0; i < indicator.Info.LineComponent.Length; i++)
                    {
                        Data.IndicatorInfo.Line line = indicator.Info.LineComponent[i];
                        Line lineobject = Lines[i];

                        // The picker is refreshed from the line's current Stroke on every Loaded
                        // of the menu as well as now, so it shows changes made elsewhere,
                        // including a stroke inherited through ColorBindIndex.
                        if (line.doColor)
                        {
                            contextmenu.AddSeparator();
                            CircleColorPicker colorpicker = contextmenu.AddColorPicker(line.Name + " Color");

                            contextmenu.Loaded += new RoutedEventHandler(delegate(object a, RoutedEventArgs b)
                            {
                                colorpicker.SetBrush(lineobject.Stroke, false);
                            });
                            colorpicker.SetBrush(lineobject.Stroke, false);
                            colorpicker.ColorUpdated += new CircleColorPicker.ColorUpdatedEventHandler(
                                delegate()
                                {
                                    lineobject.Stroke = colorpicker.GetBrush();
                                    this.InvalidateVisual();
                                }
                            );
                        }

                        // Fill picker for lines marked for filling; it edits the line's Fill in
                        // the same way the stroke picker edits Stroke.
                        if (line.Fill)
                        {
                            contextmenu.AddSeparator();
                            CircleColorPicker colorpicker = contextmenu.AddColorPicker(line.Name + " Fill");

                            contextmenu.Loaded += new RoutedEventHandler(delegate(object a, RoutedEventArgs b)
                            {
                                colorpicker.SetBrush(lineobject.Fill, false);
                            });
                            colorpicker.SetBrush(lineobject.Fill);
                            colorpicker.ColorUpdated += new CircleColorPicker.ColorUpdatedEventHandler(
                                delegate()
                                {
                                    lineobject.Fill = colorpicker.GetBrush();
                                    lineobject.InvalidateVisual();
                                }
                            );
                        }
                    }
                }

                if (indicator.Info.AreaComponent != null)
                {
                    for (int i = 0; i < indicator.Info.AreaComponent.Length; i++)
                    {
                        Data.IndicatorInfo.Area area = indicator.Info.AreaComponent[i];
                        Viz.Area areaobject = areas[i];

                        // The label states which fill it edits only when both exist. With both
                        // high and low fills and Name "Cloud" this gives "Cloud High Fill"; with
                        // the high fill alone it gives "Cloud Fill", or "Fill" when Name is empty.
                        if (area.doFillHigh)
                        {
                            contextmenu.AddSeparator();
                            string name = "Fill";
                            if (area.doFillLow)
                                name = "High " + name;
                            if (area.Name != "")
                                name = area.Name + " " + name;
                            CircleColorPicker colorPicker = contextmenu.AddColorPicker(name);
                            bool runonce = true;
                            // The picker's wiring waits for this element's Loaded event. The
                            // runonce flag makes it happen on the first such event only, so
                            // repeated Loaded events do not stack duplicate handlers on the picker
                            // or the menu.
                            this.Loaded += new System.Windows.RoutedEventHandler(delegate(object A, System.Windows.RoutedEventArgs B)
                            {
                                if (runonce)
                                {
                                    contextmenu.Loaded += new System.Windows.RoutedEventHandler(delegate(object L, System.Windows.RoutedEventArgs N)
                                    {
                                        colorPicker.SetBrush(areaobject.UpFill, false);
                                    });
                                    colorPicker.SetBrush(areaobject.UpFill, false);
                                    colorPicker.ColorUpdated += new CircleColorPicker.ColorUpdatedEventHandler(delegate()
                                    {
                                        areaobject.UpFill = colorPicker.GetBrush();
                                        areaobject.InvalidateVisual();
                                    });
                                    runonce = false;
                                }
                            });
                        }

                        // The low fill mirrors the high fill but reads and writes the area's
                        // DownFill.
                        if (area.doFillLow)
                        {
                            contextmenu.AddSeparator();
                            string name = "Fill";
                            if (area.doFillHigh)
                                name = "Low " + name;
                            if (area.Name != "")
                                name = area.Name + " " + name;
                            CircleColorPicker colorPicker = contextmenu.AddColorPicker(name);
                            bool runonce = true;
                            this.Loaded += new System.Windows.RoutedEventHandler(delegate(object A, System.Windows.RoutedEventArgs B)
                            {
                                if (runonce)
                                {
                                    contextmenu.Loaded += new System.Windows.RoutedEventHandler(delegate(object L, System.Windows.RoutedEventArgs N)
                                    {
                                        colorPicker.SetBrush(areaobject.DownFill, false);
                                    });
                                    colorPicker.SetBrush(areaobject.DownFill, false);
                                    colorPicker.ColorUpdated += new CircleColorPicker.ColorUpdatedEventHandler(delegate()
                                    {
                                        areaobject.DownFill = colorPicker.GetBrush();
                                        areaobject.InvalidateVisual();
                                    });
                                    runonce = false;
                                }
                            });
                        }
                    }
                }
                
				if (indicator.Info.AreaSingleColorComponent != null)
                {
                    for (int i = 0; i < indicator.Info.AreaSingleColorComponent.Length; i++)
                    {
                        Data.IndicatorInfo.AreaSingleColor area = indicator.Info.AreaSingleColorComponent[i];
                        Viz.AreaSingleColor areaobject = areastinglecolors[i];

                        // Single-colour areas get one picker editing Fill, labelled "Fill" or
                        // "Name Fill", with the same deferred, run-once wiring.
                        if (area.doFill)
                        {
                            contextmenu.AddSeparator();
                            string name = "Fill";
							if (area.Name != "")
                                name = area.Name + " " + name;
                            CircleColorPicker colorPicker = contextmenu.AddColorPicker(name);
                            bool runonce = true;
                            this.Loaded += new System.Windows.RoutedEventHandler(delegate(object A, System.Windows.RoutedEventArgs B)
                            {
                                if (runonce)
                                {
                                    contextmenu.Loaded += new System.Windows.RoutedEventHandler(delegate(object L, System.Windows.RoutedEventArgs N)
                                    {
                                        colorPicker.SetBrush(areaobject.Fill, false);
                                    });
                                    colorPicker.SetBrush(areaobject.Fill, false);
                                    colorPicker.ColorUpdated += new CircleColorPicker.ColorUpdatedEventHandler(delegate()
                                    {
                                        areaobject.Fill = colorPicker.GetBrush();
                                        areaobject.InvalidateVisual();
                                    });
                                    runonce = false;
                                }
                            });
                        }
                    }
                }

                if (indicator.Info.CandleComponent != null)
                {
					// Only when the indicator allows it, a checkbox switches the candlestick
					// between line and candle drawing and swaps which group of rows is visible.
					if (indicator.Info.CandleComponent.ModifyShowAsLine)
					{
						contextmenu.AddSeparator();
						CheckBox lineCheckbox = contextmenu.AddCheckBox("Draw Line", candlestick.IsLine);
						lineCheckbox.Click += new RoutedEventHandler(
							delegate(object a, RoutedEventArgs b)
							{
								candlestick.IsLine = lineCheckbox.IsChecked.Value;
								candlestick.InvalidateVisual();

								if (lineCheckbox.IsChecked.Value == false)
								{
									ShowCandleControls();
								}
								else
								{
									ShowLineControls();
								}
							}
						);
					}

                    // Line-mode rows are built when line mode is possible, either switchable or
                    // fixed on, and are recorded in LineStuff so they can be hidden as a group.
                    if (indicator.Info.CandleComponent.ModifyShowAsLine || indicator.Info.CandleComponent.ShowAsLine)
                    {
                        LineStuff = new List<UIElement>();
                        if (indicator.Info.doThickness)
                        {
                            LineStuff.Add(contextmenu.AddSeparator());
                            Slider slider = contextmenu.AddSlider("Thickness", 1, 10, 1);
                            slider.Value = Math.Max(candlestick.Thickness, 1);
                            slider.ValueChanged += new RoutedPropertyChangedEventHandler<double>(
                                delegate(object sender, RoutedPropertyChangedEventArgs<double> e)
                                {
                                    // This thickness affects only the candlestick, not the Lines
                                    // used by line components.
                                    candlestick.Thickness = (int)slider.Value;
                                    candlestick.InvalidateVisual();
                                }
                            );
                            LineStuff.Add(slider);
                        }

                        if (indicator.Info.CandleComponent.doColor)
                        {
                            LineStuff.Add(contextmenu.AddSeparator());
                            CircleColorPicker colorpicker = contextmenu.AddColorPicker("Line Color");

                            contextmenu.Loaded += new RoutedEventHandler(delegate(object a, RoutedEventArgs b)
                            {
                                colorpicker.SetBrush(candlestick.Stroke, false);
                            });
                            colorpicker.SetBrush(candlestick.Stroke, false);
                            colorpicker.ColorUpdated += new CircleColorPicker.ColorUpdatedEventHandler(
                                delegate()
                                {
                                    candlestick.Stroke = colorpicker.GetBrush();
                                    this.InvalidateVisual();
                                }
                            );
                            LineStuff.Add(colorpicker);
                        }

                        if (indicator.Info.CandleComponent.doFill)
                        {
                            LineStuff.Add(contextmenu.AddSeparator());
                            CircleColorPicker colorpicker = contextmenu.AddColorPicker("Line Fill");

                            contextmenu.Loaded += new RoutedEventHandler(delegate(object a, RoutedEventArgs b)
                            {
                                colorpicker.SetBrush(candlestick.Fill, false);
                            });
                            colorpicker.SetBrush(candlestick.Fill, false);
                            colorpicker.ColorUpdated += new CircleColorPicker.ColorUpdatedEventHandler(
                                delegate()
                                {
                                    candlestick.Fill = colorpicker.GetBrush();
                                    this.InvalidateVisual();
                                }
                            );
                            LineStuff.Add(colorpicker);
                        }
                    }
					// Candle-mode rows are built when candle mode is possible; the up and down
					// pickers are recorded in CandleStuff with their separators.
					if (indicator.Info.CandleComponent.ModifyShowAsLine || !indicator.Info.CandleComponent.ShowAsLine)
					{
						CandleStuff = new List<UIElement>();
						// CANDLE STUFF

						if (indicator.Info.CandleComponent.doColor)
						{
							CandleStuff.Add(contextmenu.AddSeparator());
							CircleColorPicker colorpicker = contextmenu.AddColorPicker("Up Color");

							contextmenu.Loaded += new RoutedEventHandler(delegate(object a, RoutedEventArgs b)
							{
								colorpicker.SetBrush(candlestick.UpFill, false);
							});
							colorpicker.SetBrush(candlestick.UpFill, false);
							colorpicker.ColorUpdated += new CircleColorPicker.ColorUpdatedEventHandler(
								delegate()
								{
									candlestick.UpFill = colorpicker.GetBrush();
									candlestick.InvalidateVisual();
								}
							);

							CandleStuff.Add(colorpicker);
							CandleStuff.Add(contextmenu.AddSeparator());
							CircleColorPicker colorpicker2 = contextmenu.AddColorPicker("Down Color");

							contextmenu.Loaded += new RoutedEventHandler(delegate(object a, RoutedEventArgs b)
							{
								colorpicker2.SetBrush(candlestick.DownFill, false);
							});
							colorpicker2.SetBrush(candlestick.DownFill, false);
							colorpicker2.ColorUpdated += new CircleColorPicker.ColorUpdatedEventHandler(
								delegate()
								{
									candlestick.DownFill = colorpicker2.GetBrush();
									candlestick.InvalidateVisual();
								}
							);
							CandleStuff.Add(colorpicker2);
						}
					}

                    Debug.WriteLine(candlestick.IsLine.ToString());

                    // Sets the initial row visibility to match the candlestick's current mode. The
                    // menu is built with every row present, so this hides the rows for the
                    // inactive mode.
                    if (candlestick.IsLine)
                    {
                        ShowLineControls();
                    }
                    else
                    {
                        ShowCandleControls();
                    }
                }
            }

            return contextmenu;
        }

        /// <summary>
        /// Shows the line-mode rows and hides the candle-mode rows; either list may be null when
        /// that mode cannot occur.
        /// </summary>
        private void ShowLineControls()
        {
            if (LineStuff != null)
                foreach (UIElement u in LineStuff)
                {
                    contextmenu.ShowRow(u);
                }
            if (CandleStuff != null)
                foreach (UIElement u in CandleStuff)
                {
                    contextmenu.HideRow(u);
                }
        }

        /// <summary>
        /// The reverse of ShowLineControls: shows the candle-mode rows and hides the line-mode
        /// rows.
        /// </summary>
        private void ShowCandleControls()
        {
            if (LineStuff != null)
                foreach (UIElement u in LineStuff)
                {
                    contextmenu.HideRow(u);
                }
            if (CandleStuff != null)
                foreach (UIElement u in CandleStuff)
                {
                    contextmenu.ShowRow(u);
                }
        }

        /// <summary>
        /// Handler for the asset's OHLC change event. The recalculate and refresh run as one unit
        /// through ThreadManager.Dispatch with this element, so the indicator is always
        /// recalculated before SourceChanged redraws from it.
        /// </summary>
        private void iSourceChanged(object sender)
        {
            ThreadManager.Dispatch(this, new ThreadManager.NoParam(delegate()
            {
                indicator.Calculate();
                SourceChanged(false);
            }));
        }

        /// <summary>
        /// Detaches from the asset after the base cleanup. Any exception is ignored, for example
        /// when Load never ran and Asset is still null.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();
            try
            {
                indicator.Asset.OHLC.DataChangedEvent -= iSourceChanged;
            }
            catch
            { }
        }
    }

    /// <summary>
    /// Variant for the automatic trend line indicator. Besides the base visuals, it adds standalone
    /// TrendLine elements directly to the parent chart rather than to this group.
    /// </summary>
    public class AutoTrendLines2 : Indicator
    {
        /// <summary>
        /// Trend lines this element has put on the parent chart, kept so each Load or Destroy can
        /// remove exactly those.
        /// </summary>
        List<TrendLine> bin = new List<TrendLine>();

        public AutoTrendLines2(Data.Indicator.Indicator _indicator)
            : base(_indicator)
        {
        }

        /// <summary>
        /// Old trend lines are removed before the base reload, so repeated loads do not leave stale
        /// lines on the chart; ParentChart must be set before this runs.
        /// </summary>
        public override void Load(Asset asset)
        {
            foreach (TrendLine l in bin)
            {
                ParentChart.Remove(l);
            }
            bin = new List<TrendLine>();
            base.Load(asset);

            // The wrapped indicator is expected to be the data-layer AutoTrendLines2, whose
            // Resistance and Support lists supply the segments.
            Data.Indicator.AutoTrendLines2 ind = indicator as Data.Indicator.AutoTrendLines2;

            foreach (Data.Indicator.AutoTrendLines2.Line line in ind.Resistance)
            {
                // Only lines with no entries in ConflictIndex are drawn.
                if (line.ConflictIndex.Count <= 0)
                {
                    // Each trend line shares this element's delete callback, so deleting one
                    // routes through the same removal path as the indicator.
                    TrendLine l = new TrendLine
                    {
                        Start = line.Start,
                        End = line.End,
                        delete = delete
                    };
                    l.State = TrendLine.States.Line;
                    l.SetResourceReference(ChartElement.StrokeProperty, "ResistanceLine");
                    l.Thickness = 2;
                    bin.Add(l);
                    ParentChart.Add(l);
                }
            }

            foreach (Data.Indicator.AutoTrendLines2.Line line in ind.Support)
            {
                if (line.ConflictIndex.Count <= 0)
                {
                    TrendLine l = new TrendLine
                    {
                        Start = line.Start,
                        End = line.End,
                        delete = delete
                    };
                    l.State = TrendLine.States.Line;
                    // Support lines use the SupportLine resource, at the same fixed thickness of 2
                    // as the resistance lines.
                    l.SetResourceReference(ChartElement.StrokeProperty, "SupportLine");
                    l.Thickness = 2;
                    bin.Add(l);
                    ParentChart.Add(l);
                }
            }

            // Sets the group's own Stroke to the resistance colour resource, replacing any stroke
            // binding the base Load made.
            SetResourceReference(ChartElement.StrokeProperty, "ResistanceLine");
        }

        /// <summary>
        /// Removes the trend lines from the parent chart as well, since the base Destroy only
        /// handles this group and the event subscription.
        /// </summary>
        public override void Destroy()
        {
            base.Destroy();

            foreach (TrendLine l in bin)
            {
                ParentChart.Remove(l);
            }
            bin = new List<TrendLine>();
        }
    }
}
