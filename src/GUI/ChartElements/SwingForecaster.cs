/*
 * A chart tool that draws swing forecasts as separate line segments over the price pane. Load
 * wraps an indicator for the asset and binds two line sources to it. The start points come from
 * XStart and YStart, and the end points come from Xf and Yf. Segment i runs from start point i to
 * end point i. The lazily built context menu changes the indicator's Period and the pen, then
 * redraws through the inherited refresh.
 */
using System;
using System.Linq;
using ChartSellaVik.Data.Indicator;
using ChartSellaVik.Viz;
using System.Windows.Controls;
using System.Windows;
using ChartSellaVik.Data;

namespace ChartSellaVik.GUI.ChartElements
{
    class SwingForecaster : LineSegments, IChartElements 
    {
        private ControlMenu contextmenu;
        /// <summary>
        /// Created by Load. The parameterless constructor leaves it null, so Load must run before
        /// the menu, ParametersChanged or SourceChanged is used.
        /// </summary>
        private ChartSellaVik.Data.Indicator.SwingForecaster forecaster;
        private LineSource<ChartSellaVik.Data.Indicator.SwingForecaster, DateTime, double> source;
        private LineSource<ChartSellaVik.Data.Indicator.SwingForecaster, DateTime, double> endsource;
        
        public bool Overlay
        {
            get { return true; }
        }
        public Func<ChartElement, int> delete { get; set; }



        public Asset Asset { get; set; }
        public SwingForecaster() : base()
        {
        }
        public SwingForecaster(Asset asset)
        {
            Load(asset);
        }
        public void Load(Asset asset)
        {
            Text = "SwingForecaster";
             forecaster = new ChartSellaVik.Data.Indicator.SwingForecaster(asset);
             SetExtraText();
            // Supplies the segment end points. LineSegments pairs them by index with the start
            // points below, so both arrays must be the same length.
            source = new LineSource<ChartSellaVik.Data.Indicator.SwingForecaster, DateTime, double>(forecaster);
            this.DataSource = source;


            source.GetXArray = delegate(ChartSellaVik.Data.Indicator.SwingForecaster y) { return y.Xf; };
            source.GetXValue = delegate(DateTime y) { return y.ToOADate(); };
            source.GetYArray = delegate(ChartSellaVik.Data.Indicator.SwingForecaster y) { return y.Yf; };
            source.GetYValue = delegate(double y) { return y; };

           
            // Supplies the segment start points. LineSegments also uses this source for the
            // element's left edge.
            endsource = new LineSource<ChartSellaVik.Data.Indicator.SwingForecaster, DateTime, double>(forecaster);
            this.StartDataSource = endsource;


            endsource.GetXArray = delegate(ChartSellaVik.Data.Indicator.SwingForecaster y) { return y.XStart; };
            endsource.GetXValue = delegate(DateTime y) { return y.ToOADate(); };
            endsource.GetYArray = delegate(ChartSellaVik.Data.Indicator.SwingForecaster y) { return y.YStart; };
            endsource.GetYValue = delegate(double y) { return y; };
        }
        void SetExtraText()
        {
            ExtraText = "(" + forecaster.Period + ")";
        }

        public Menu GetContextMenu()
        {
            // The menu is built once and cached. Later calls return the same controls, which stay
            // wired to this element's forecaster.
            if (contextmenu == null)
            {
                contextmenu = new ControlMenu();
                contextmenu.Title = "Edit Swing Forecaster";

                // Calls the delete callback at click time, so the callback must be set before the
                // user clicks.
                contextmenu.AddDelete().Click += delegate { delete(this); };

                contextmenu.AddSeparator();
                {
                    TextBox tb = contextmenu.AddText();
                    tb.TextAlignment = TextAlignment.Center;
                    tb.Text = "This tool forecasts the price level of the next swing.\nThe last forecast assumes that the present swing has finished.";
                }
                contextmenu.AddSeparator();
                {
                    // The slider runs from 1 to 20 in steps of 1 and starts at the forecaster's
                    // current Period.
                    Slider s = contextmenu.AddSlider("Sensitivity", 1.0, 20.0, 1.0);
                    s.Value = forecaster.Period;

                    TextBox tb = contextmenu.AddText();
                    tb.TextAlignment = TextAlignment.Center;
                    // A height of zero hides the warning box until the sensitivity handler needs
                    // it.
                    tb.Height = 0.0;
                    tb.Text = "";


                    contextmenu.AddSeparator();
                    
                    

                    s.ValueChanged += delegate(object a, RoutedPropertyChangedEventArgs<double> b)
                    {
                        // The cast drops any fraction, so only whole periods reach the forecaster.
                        forecaster.Period = (int)s.Value;
                        
                            // Calls the base refresh directly. The overridden SourceChanged would
                            // run FindBest after the user has chosen a period.
                            BaseSourceChanged();
                            SetExtraText();
                            // With five or fewer forecast points, for example 5, the warning
                            // appears. With 6 or more it is hidden again.
                            if (forecaster.Yf.Count <= 5)
                            {
                                // A NaN height lets the box size itself to the warning text.
                                tb.Height = double.NaN;
                                tb.Text = "There isn't enough prices to make a good forecast.";
                            }
                            else
                            {
                                tb.Height = 0.0;
                                tb.Text = "";
                            }
                        
                    };
                }
                {
                    Slider s = contextmenu.AddSlider("Thickness", 1.0, 10.0, 1.0);
                    s.Value = Thickness;
                    s.ValueChanged += delegate(object sender, RoutedPropertyChangedEventArgs<double> e)
                    {
                        // Thickness is truncated to a whole value, and InvalidateVisual redraws
                        // the segments with the new pen.
                        Thickness = (int)s.Value;
                        InvalidateVisual();
                    };
                }
                contextmenu.AddSeparator();
                {
                    CircleColorPicker p = contextmenu.AddColorPicker("Line Color");
                    p.SetBrush(Stroke);
                    p.GUIColorUpdated += delegate()
                    {
                        // Replaces the stroke brush rather than changing it, because OnRender
                        // freezes the brush it draws with.
                        Stroke = p.GetBrush();
                        InvalidateVisual();
                    };
                }
            }
            return contextmenu;
        }


        public void ParametersChanged()
        {
            // Recalculates with the current Period, then refilters and redraws without running
            // FindBest.
            forecaster.Calculate();
            base.SourceChanged();
        }

        public override void SourceChanged()
        {
            // A source change first lets the forecaster run FindBest, then refilters and redraws
            // the segments.
            forecaster.FindBest();
            base.SourceChanged();
        }
        private void BaseSourceChanged()
        {
            base.SourceChanged();
        }
    }
}
