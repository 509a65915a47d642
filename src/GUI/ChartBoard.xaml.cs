/*
 * Shows one asset's prices as a stack of linked WPF charts, with indicator panes, drawing tools,
 * tabbed menus, image export and background price loading. Update switches assets: it saves the
 * current layout into the old asset's AssetTag, clears the grid, then either builds a fresh
 * candlestick view or restores the layout stored in the new asset's tag. The mouse handlers drive
 * the States machine. In Ok, a left drag pans and a click on a highlighted figure starts moving
 * it. DrawingStage1 waits for the click that places a new figure, and DrawingStage2 lasts until
 * the button is released. Every chart joins one XAxisLink, and each added element is recorded in
 * the tag's ChartElements so Delete can remove it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using ChartSellaVik.GUI.ChartElements;
using ChartSellaVik.Viz;
using ChartSellaVik.Data;
using ChartSellaVik.Data.Indicator;
using System.Threading;
using ChartSellaVik.Helper;
using Indicator = ChartSellaVik.GUI.ChartElements.Indicator;

namespace ChartSellaVik.GUI
{
    public partial class ChartBoard : UserControl
    {
        private delegate void MouseMoveDelegate(object sender, MouseEventArgs e);

        /// <summary>
        /// Owning window; its MainGrid is where ShowContextMenu places menus and HideContextMenu
        /// removes them.
        /// </summary>
        public MainWindow Mother { get; set; }
        public Asset Asset { get; set; }
        
        /// <summary>
        /// Casts Asset.Tag, so it returns null while the asset has no tag yet and throws if Asset
        /// itself is null.
        /// </summary>
        public AssetTag AssetTag { get { return (AssetTag)Asset.Tag; } }
        public CandleStick MainElement { get; set; }

        /// <summary>
        /// Loading and Ok allow hit testing; the two drawing stages turn it off so existing
        /// elements ignore the mouse while a figure is being placed or dragged.
        /// </summary>
        public enum States { Loading, Ok, DrawingStage1, DrawingStage2 }
        public States State { get; private set; }

        /// <summary>
        /// Ranges applied by IntervalView; each one ends at the last bar.
        /// </summary>
        public enum TimeInterval { Month1, Month6, Year1, Year2, Max }
        
        /// <summary>
        /// Read from resources in the constructor and set as Cursor while a horizontal or vertical
        /// line is being placed.
        /// </summary>
        private Cursor HLineCur;
        private Cursor VLineCur;

        /// <summary>
        /// The figure being placed or moved. StartNewFigure sets it for new figures,
        /// OnMouseLeftDown sets it for existing ones, and ActivateChartFigure and OnMouseLeftUp
        /// attach and detach its MouseMove handler.
        /// </summary>
        private ChartFigure ChartFigure;

        /// <summary>
        /// Every chart in the grid is added here, so all charts share one horizontal range.
        /// </summary>
        private XAxisLink xlink;

        /// <summary>
        /// Set only on a left-down in Ok that hit neither a legend nor a movable figure. Cleared on
        /// every left-up.
        /// </summary>
        private bool panning = false;
        /// <summary>
        /// When true, left clicks on highlighted figures fall through to panning instead of moving
        /// the figure.
        /// </summary>
        private bool LockChartFigures = false;

        /// <summary>
        /// Changes hit testing first and assigns State last. OffHitTest and OnHitTest only reach
        /// charts already in the grid, so a chart added later keeps its own setting.
        /// </summary>
        public void SetState(States state)
        {
            switch (state)
            {
                case States.Loading:
                    OnHitTest();
                    break;
                case States.Ok:
                    OnHitTest();
                    // Restores the arrow after a drawing cursor such as HLineCur.
                    Cursor = Cursors.Arrow;
                    break;
                case States.DrawingStage1:
                    OffHitTest();
                    break;
                case States.DrawingStage2:
                    OffHitTest();
                    break;
            }
            State = state;
        }

        /// <summary>
        /// Wires the mouse handlers on MainGrid, sets up MainChart and the axis link, reads cursors
        /// from resources, applies the registration look and subscribes to server updates.
        /// </summary>
        public ChartBoard()
        {
            InitializeComponent();
            Loading.Visibility = Visibility.Visible;

            MainGrid.MouseLeftButtonDown += OnMouseLeftDown;
            MainGrid.MouseUp += OnMouseLeftUp;
            MainGrid.MouseLeave += OnMouseLeave;
            MainGrid.MouseMove += OnMouseMove;
            MainGrid.MouseWheel += OnMouseWheel;
            MainGrid.MouseRightButtonDown += MouseRightDown;

            // MainChart's own panning and zooming are off; the board calls Pan and Zoom itself
            // from its mouse handlers.
            MainChart.AutoRangeY = true;
            MainChart.HandleUserPanning = false;
            MainChart.HandleUserZooming = false;
            MainChart.XAxis.TextSize = 14;

            // Starts in Loading until Update has shown an asset.
            SetState(States.Loading);

            xlink = new XAxisLink();
            xlink.Add(MainChart);

            // Each resource must be a FrameworkElement that carries a Cursor, or the cast throws.
            HLineCur = ((FrameworkElement)Resources["HLineCur"]).Cursor;
            VLineCur = ((FrameworkElement)Resources["VLineCur"]).Cursor;

            // Unregistered users see the forecasters panel dimmed to a quarter opacity, with a
            // notice shown over it.
            if (!ChartSellaVik.legal.Registration.IsRegistered)
            {
                ForcastersNotRegistered.Visibility = Visibility.Visible;
                ForecastersStackPanel.Opacity = .25;
            }
            // Lets the XAML bind to this control's own properties.
            this.DataContext = this;

            // Prices are reloaded through OnUpdateFromServer whenever this event fires.
            SellaVik.MySelf.UpdatedFromServerEvent += new SellaVik.UpdatedFromServerEventHanlder(OnUpdateFromServer);
        }

        /// <summary>
        /// Fills the indicator submenus once the control is loaded.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            LoadMenus();
        }

        /// <summary>
        /// Passing the asset already shown does nothing. Otherwise the order matters: the old
        /// layout is saved while Asset still points at the old asset, the old data event is
        /// detached, the grid is cleared, and only then is the new asset assigned and subscribed.
        /// </summary>
        public void Update(Asset asset)
        {
            if (asset == Asset)
            {
                return;
            }
            else
            {
                SetState(States.Loading);

                // Must run before Asset is reassigned, because it writes into the old asset's tag.
                UpdateAssetTag();

                if (Asset != null)
                {
                    // Detaching this handler stops data changes on the previous asset from
                    // redrawing this board.
                    Asset.OHLC.FinalDataChangedEvent -= RefreshAllCharts;
                }

                ClearAll();
                Asset = asset; //needs to be done after clearall() because the asset tag points to the asset.
                Asset.OHLC.FinalDataChangedEvent += RefreshAllCharts;
                // Only FOREX assets show weekends; for every other exchange weekend gaps are
                // hidden. This is a shared flag in Viz, not a per-chart setting.
                if (asset.Exchange == "FOREX")
                {
                    Viz.HideWeekend.Hide = false;
                }
                else
                {
                    Viz.HideWeekend.Hide = true;
                }

                // An asset with no bars keeps the control hidden during setup; it is made visible
                // again at the end of Update.
                if (Asset.OHLC.Count == 0)
                {
                    Visibility = Visibility.Hidden;
                }

                // First time this asset is shown: it gets a fresh tag, a candlestick main element
                // added without a startup context menu, and a one-year view.
                if (Asset.Tag == null)
                {
                    Asset.Tag = new AssetTag();

                    BindLoadingBar();

                    CandleStick element = new CandleStick(asset);
                    // Resource references let the candle colours follow theme changes.
                    element.SetResourceReference(Candlestick.UpFillProperty, "UpCandleColor");
                    element.SetResourceReference(Candlestick.DownFillProperty, "DownCandleColor");
                    AssetTag.Main = element;
                    AddNewElement(element, false);
                    
                    IntervalView(TimeInterval.Year1);
                }
                else
                {
                    // The asset was shown before, so its saved elements, range and row heights are
                    // restored.
                    UpdateFromAssetTag();
                }
                
                AssetTabButton.Content = asset.Symbol;
                TabBorder.Visibility = Visibility.Visible;
                AssetTab.IsSelected = true;
                HighlightTabMenuButton(AssetTabButton);
                // Any exception from LoadAssetTab is discarded, so the board still reaches Ok and
                // becomes visible.
                try
                {
                    LoadAssetTab();
                }
                catch
                {
                }

                // With exactly one bar, the candlestick display is requested; DisplayAsCandleStick
                // still applies its own empty-candle check.
                if (Asset.OHLC.Count == 1)
                {
                    DisplayAsCandleStick();
                }
                SetState(States.Ok);
                Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Saves the current x range, every row height (splitter rows included, so indexes match
        /// RowDefinitions) and the elements of every Chart in the grid into the current asset's
        /// tag. It does nothing when no asset is set.
        /// </summary>
        private void UpdateAssetTag()
        {
            if (Asset != null)
            {
                AssetTag.leftright = MainChart.LeftRight;
                AssetTag.ChartSizes = new List<GridLength>();
                
                foreach (RowDefinition rd in MainGrid.RowDefinitions)
                {
                    AssetTag.ChartSizes.Add(rd.Height);
                }

                this.AssetTag.ChartElements = new List<ChartElement>();

                for (int i = 0; i < MainGrid.Children.Count; i++)
                {
                    if (MainGrid.Children[i] is Chart)
                    {
                        Chart c = MainGrid.Children[i] as Chart;
                        AssetTag.ChartElements.AddRange(c.ChartElements);
                    }
                }
            }
        }
        /// <summary>
        /// Overlay elements go back onto MainChart. Every other element is taken from its old chart
        /// and given a new chart row at a ratio of .3. Heights are then applied by index, so the
        /// rebuilt grid must hold at least as many rows as ChartSizes.
        /// </summary>
        private void UpdateFromAssetTag()
        {
            MainChart.LeftRight = AssetTag.leftright;
            foreach (IChartElements ice in AssetTag.ChartElements)
            {
                if (ice.Overlay)
                {
                    MainChart.Add((ChartElement)ice);
                }
                else
                {
                    ((ChartElement)ice).ParentChart.Remove((ChartElement)ice);
                    AddNewChart(.3).Add((ChartElement)ice);
                }
            }
            for (int i = 0; i < AssetTag.ChartSizes.Count; i++)
            {
                MainGrid.RowDefinitions[i].Height = AssetTag.ChartSizes[i];
            }
            
            // Re-points the loading indicator at this asset's tag.
            BindLoadingBar();
        }

        /// <summary>
        /// Fundamentals are hidden for INDEX or FOREX exchanges and for INDEX sectors, compared
        /// case-insensitively, with null treated as empty. The ratio block is also hidden when
        /// every ratio is zero, and the sector block when both Sector and Industry are empty
        /// strings.
        /// </summary>
        private void LoadAssetTab()
        {
            if ((Asset.Exchange ?? "").ToUpper() == "INDEX" || (Asset.Exchange ?? "").ToUpper() == "FOREX" || (Asset.Sector ?? "").ToUpper() == "INDEX")
            {
                FundamentalData.Visibility = Visibility.Collapsed;
                FundamentalData2.Visibility = Visibility.Collapsed;
            }
            else
            {
                FundamentalData.Visibility = Visibility.Visible;
                FundamentalData2.Visibility = Visibility.Visible;
            }

            if (Asset.DivYield == 0 && Asset.DPS == 0 && Asset.EPS == 0 && Asset.PE == 0 && Asset.PEG == 0 && Asset.PTB == 0 && Asset.PTS == 0 && Asset.Shares == 0)
            {
                FundamentalData2.Visibility = Visibility.Collapsed;
            }
            if (Asset.Sector == "" && Asset.Industry == "")
            {
                FundamentalData.Visibility = Visibility.Collapsed;
            }

            // For example, a ChangeInPercent of 1.234 shows as "1.23%".
            Binding binding = new Binding("ChangeInPercent") { Source = Asset, StringFormat = "{0:0.##}%" };
            PercentChange.SetBinding(TextBlock.TextProperty, binding);
            // The converter receives the negative and positive theme brushes, so the text colour
            // follows the sign of the change.
            binding = new Binding("ChangeInPercent") { Source = Asset, 
                Converter = new ThemeColorConverter((Brush)TryFindResource("NegativeColor"), (Brush)TryFindResource("PositiveColor")) };
            PercentChange.SetBinding(TextBlock.ForegroundProperty, binding);
            Ticker.Content = Asset.Symbol;
            // Thousands separators with two to four decimals, for example 1234.5 becomes
            // "1,234.50".
            binding = new Binding("LastPrice") { Source = Asset, StringFormat = "{0:#,0.00##}" };
            LatestPrice.SetBinding(TextBlock.TextProperty, binding);
            binding = new Binding("Change") { Source = Asset, StringFormat = "{0:#,0.00##}" };
            Change.SetBinding(TextBlock.TextProperty, binding);
            binding = new Binding("Change") { Source = Asset, 
                Converter = new ThemeColorConverter((Brush)TryFindResource("NegativeColor"), (Brush)TryFindResource("PositiveColor")) };
            Change.SetBinding(TextBlock.ForegroundProperty, binding);
            PE.SetBinding(TextBlock.TextProperty, new Binding("CalculatedPE") { Source = Asset, StringFormat = "{0:N}" });
            EPS.SetBinding(TextBlock.TextProperty, new Binding("EPS") { Source = Asset, StringFormat = "{0:N}" });
            PEG.SetBinding(TextBlock.TextProperty, new Binding("PEG") { Source = Asset, StringFormat = "{0:N}" });
            DivYield.SetBinding(TextBlock.TextProperty, new Binding("CalculatedDivYield") { Source = Asset, StringFormat = "{0:N}%" });
            DPS.SetBinding(TextBlock.TextProperty, new Binding("DPS") { Source = Asset, StringFormat = "{0:N}" });
            // Whole number with separators, for example 1500000 becomes "1,500,000".
            Shares.SetBinding(TextBlock.TextProperty, new Binding("Shares") { Source = Asset, StringFormat = "{0:n0}" });
            PTS.SetBinding(TextBlock.TextProperty, new Binding("CalculatedPTS") { Source = Asset, StringFormat = "{0:N}" });
            PTB.SetBinding(TextBlock.TextProperty, new Binding("CalculatedPTB") { Source = Asset, StringFormat = "{0:N}" });
            // The exchange is appended in parentheses only when it is non-null and non-empty, for
            // example Name "Acme" and exchange "XYZ" give "Acme (XYZ)".
            CompanyName.Content = Asset.Name + (Asset.Exchange != null && Asset.Exchange != "" ? " (" + Asset.Exchange + ")" : "");
            Sector.Text = Asset.Sector;
            Industry.Text = Asset.Industry;
        }

        /// <summary>
        /// The loading indicator and its border both follow the tag's Visibility. StartLoading and
        /// StopLoading on the tag, and the direct sets in OnUpdateFromServer, therefore show or
        /// hide the bar.
        /// </summary>
        private void BindLoadingBar()
        {
            Binding binding = new Binding("Visibility") { Source = AssetTag };
            Loading.SetBinding(Loading.VisibilityProperty, binding);
            LoadingBorder.SetBinding(Border.VisibilityProperty, binding);
        }

        /// <summary>
        /// Leaves a single 75-star row that holds only MainChart, with its x axis shown and its
        /// elements cleared. Other charts are dropped from the grid, while their elements stay
        /// listed in the old tag.
        /// </summary>
        private void ClearAll()
        {
            MainGrid.RowDefinitions.Clear();
            MainGrid.RowDefinitions.Add(new RowDefinition()
            {
                Height = new GridLength(75, GridUnitType.Star)
            });
            MainGrid.Children.Clear();
            
            MainChart.XAxis.Display = true;
            MainGrid.Children.Add(MainChart);
            Grid.SetRow(MainChart, 0);

            MainChart.Clear();
        }

        /// <summary>
        /// Appends a splitter row and a chart row under the existing charts and links the new
        /// chart's x axis. The scan from the end finds the chart that was at the bottom, and hides
        /// its x axis so that only the new bottom chart shows labels.
        /// </summary>
        private Chart AddNewChart(double rowSize)
        {
            //turn off the x-axis on all the except the last added chart
            for (int i = MainGrid.Children.Count - 1; i >= 0; i--)
            {
                if (MainGrid.Children[i] is Chart)
                {
                    (MainGrid.Children[i] as Chart).XAxis.Display = false;
                    break;
                }
            }
            //To scale the size, we calculate total height of all current charts
            rowSize = Math.Abs(TotalRowSize() * rowSize / (rowSize - 1));
            
            //instead of using starts, we use a grid splitter below the chart.
            MainGrid.RowDefinitions.Add(new RowDefinition()
            {
                Height = new GridLength(0, GridUnitType.Auto)
            });
            // Adding the splitter and then the chart keeps child index equal to row index, which
            // DeleteChart relies on.
            GridSplitter gs = new GridSplitter();
            gs.SetResourceReference(GridSplitter.StyleProperty, "ChartSplitter");
            MainGrid.Children.Add(gs);
            Grid.SetRow(gs, MainGrid.RowDefinitions.Count - 1);
            MainGrid.RowDefinitions.Add(new RowDefinition()
            {
                Height = new GridLength(rowSize, GridUnitType.Star),
                MinHeight = 10
            });
            Chart chart = new Chart();
            chart.AutoRangeY = true;
            chart.View.RestrictChart = false;
            chart.HandleUserZooming = false;
            chart.XAxis.TextSize = 14;
            MainGrid.Children.Add(chart);
            Grid.SetRow(chart, MainGrid.RowDefinitions.Count - 1);
            // Links the new chart to the shared x range. Panning stays with the board, which pans
            // MainChart.
            xlink.Add(chart);
            chart.HandleUserPanning = false;
            
            return chart;
        }
        /// <summary>
        /// MainChart is never removed. The chart and the splitter just before it are removed,
        /// together with their rows, which relies on child index matching row index. For example,
        /// with children [Main, gs1, c1, gs2, c2], deleting c1 at index 2 leaves [Main, gs2, c2],
        /// and the rows are renumbered 0, 1, 2.
        /// </summary>
        private void DeleteChart(Chart c)
        {
            if (c == MainChart)
            {
                return;
            }

            int index = MainGrid.Children.IndexOf(c);
            MainGrid.Children.RemoveAt(index);
            MainGrid.Children.RemoveAt(index - 1);
            MainGrid.RowDefinitions.RemoveAt(index);
            MainGrid.RowDefinitions.RemoveAt(index - 1);

            for (int i = 0; i < MainGrid.Children.Count; i++)
            {
                Grid.SetRow(MainGrid.Children[i], i);
            }
            (MainGrid.Children[MainGrid.Children.Count - 1] as Chart).XAxis.Display = true;
        }

        //should be in chart or grid.
        private Chart GetMouseOverChart()
        {
            for (int i = 0; i < MainGrid.Children.Count; i++)
            {
                if (MainGrid.Children[i] is Chart && MainGrid.Children[i].IsMouseOver)
                {
                    return MainGrid.Children[i] as Chart;
                }
            }
            return null;
        }

        /// <summary>
        /// Adds up the raw Height.Value of every row without looking at unit type; AddNewChart uses
        /// it as the base for new star sizes.
        /// </summary>
        private double TotalRowSize()
        {
            double totalsize = 0;
            foreach (RowDefinition rd in MainGrid.RowDefinitions)
            {
                totalsize += rd.Height.Value;
            }
            return totalsize;
        }

        //This is used 
        //1) for hit test when the user tries to move an exitsing chart figure.
        //2) when a chart figure is created and needs to feed off the mouse position.
        private void ActivateChartFigure()
        {
            // Removing the handler before adding it keeps it attached only once, even for a figure
            // that is already active. OnMouseLeftUp detaches it again.
            ChartFigure.Click();
            ChartFigure.ParentChart.MouseMove -= ChartFigure.MouseMove;
            ChartFigure.ParentChart.MouseMove += ChartFigure.MouseMove;
        }

        /// <summary>
        /// In Ok, a click on a legend opens the highlighted element's context menu. Otherwise a
        /// click on a highlighted figure starts moving it, unless figures are locked, and any other
        /// click starts panning. In DrawingStage1 the click places the pending figure.
        /// </summary>
        private void OnMouseLeftDown(object sender, MouseButtonEventArgs e)
        {
            if (State == States.Ok)
            {
                for (int i = 0; i < MainGrid.Children.Count; i++)
                {
                    if (MainGrid.Children[i] is Chart && MainGrid.Children[i].IsMouseOver)
                    {
                        Chart c = MainGrid.Children[i] as Chart;
                        //if the user clicked on the legend, it is opening a context menu where the user can
                        //change the look and feel of the chart element.
                        if (c.Legend.IsMouseOver)
                        {
                            // Uses the chart's highlighted element, which is the element the
                            // legend shows.
                            ShowContextMenu((c.HighlightedElement as IChartElements).GetContextMenu());
                            return;
                        }
                    }
                }
                if (!LockChartFigures)
                {
                    for (int i = 0; i < MainGrid.Children.Count; i++)
                    {
                        if (MainGrid.Children[i] is Chart && MainGrid.Children[i].IsMouseOver
                        && (MainGrid.Children[i] as Chart).HighlightedElement != null
                        && (MainGrid.Children[i] as Chart).HighlightedElement is ChartFigure)
                        {
                            ChartFigure = ((MainGrid.Children[i] as Chart).HighlightedElement as ChartFigure);
                            ActivateChartFigure();
                            SetState(States.DrawingStage2);
                            return;
                        }
                    }
                }

                panning = true;
                // Stores the anchor that later Pan calls measure the drag from.
                MainChart.RecordMousePosition();
            }
            else if (State == States.DrawingStage1)
            {
                // If the click is not over any chart, nothing is added and the board stays in
                // DrawingStage1.
                OffHitTest();

                Chart mouseOverChart = GetMouseOverChart();
                if (mouseOverChart != null && ChartFigure != null)
                {
                    AddNewFigure(mouseOverChart, ChartFigure);
                    ActivateChartFigure();
                    SetState(States.DrawingStage2);
                }
            }
        }
        /// <summary>
        /// Set while the left-boundary flash runs, so that only one flash plays at a time.
        /// </summary>
        bool isAnimatingLeftBoundry;

        /// <summary>
        /// Always ends panning. In DrawingStage2 it stops the figure from following the mouse and
        /// returns to Ok.
        /// </summary>
        private void OnMouseLeftUp(object sender, MouseButtonEventArgs e)
        {
            panning = false;
            if (State == States.DrawingStage2)
            {
                ChartFigure.ParentChart.MouseMove -= ChartFigure.MouseMove;
                Cursor = Cursors.Arrow;
                SetState(States.Ok);
            }
        }

        /// <summary>
        /// Leaving the grid before the placing click cancels the pending figure, which was never
        /// added to a chart.
        /// </summary>
        private void OnMouseLeave(object sender, MouseEventArgs e)
        {
            if (State == States.DrawingStage1)
            {
                SetState(States.Ok);
            }
        }

        private void OnMouseMove(object sender, MouseEventArgs e)
        {
            // Also checks the live button state, so a release missed outside the grid does not
            // keep panning.
            if (panning && Mouse.LeftButton == MouseButtonState.Pressed)
            {
                MainChart.Pan();

                // When a drag pushes past the right limit, LeftSideBoundry flashes: opacity goes
                // from 0 to 1 in .25 s and back again (AutoReverse), after which Completed resets
                // it and clears the flag.
                if (MainChart.ExcessRightPan && isAnimatingLeftBoundry == false)
                {
                    isAnimatingLeftBoundry = true;
                    DoubleAnimation da = new DoubleAnimation(0, 1, new Duration(TimeSpan.FromSeconds(.25)), 
                        FillBehavior.Stop) { AutoReverse = true};
                    da.Completed += (object a, EventArgs b) => {
                        LeftSideBoundry.Opacity = 0;
                        isAnimatingLeftBoundry = false;
                    };
                    LeftSideBoundry.BeginAnimation(Border.OpacityProperty, da, HandoffBehavior.Compose);
                }
            }
        }

        private void OnMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (State == States.Ok || State == States.DrawingStage1)
            {
                // Zooms one step per event whatever the wheel amount, for example a Delta of 120
                // gives 1 and −240 gives −1. Wheel zoom is ignored while a figure is being
                // dragged.
                MainChart.Zoom(Math.Sign(e.Delta));
            }
        }

        /// <summary>
        /// In Ok, opens the context menu of the first hovered chart that has a highlighted element.
        /// The event is marked handled in Ok even when no menu opens, so the right click goes no
        /// further.
        /// </summary>
        private void MainGrid_PreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (State == States.Ok)
            {
                Chart cc = null;
                for (int i = 0; i < MainGrid.Children.Count; i++)
                {
                    if ((MainGrid.Children[i] is Chart) && MainGrid.Children[i].IsMouseOver && ((Chart)MainGrid.Children[i]).HighlightedElement != null)
                    {
                        cc = MainGrid.Children[i] as Chart;
                        ShowContextMenu((cc.HighlightedElement as IChartElements).GetContextMenu());
                        break;
                    }
                }
                e.Handled = true;
            }
        }

        void MouseRightDown(object sender, MouseButtonEventArgs e)
        {
 
        }

        #region Context Menu Code
        /// <summary>
        /// The sender must be a Menu; the menu is removed from the main window grid as soon as the
        /// mouse leaves it.
        /// </summary>
        public void OnMenuMouseLeave(object sender, MouseEventArgs e)
        {
            HideContextMenu((Menu)sender);
        }
        #endregion

        //Should be part of the Chart and Grid
        public void OffHitTest()
        {
            for (int i = 0; i < MainGrid.Children.Count; i++)
            {
                if (MainGrid.Children[i] is Chart)
                {
                    (MainGrid.Children[i] as Chart).HitTestEnabled = false;
                    (MainGrid.Children[i] as Chart).HighlightedElement = null;
                }
            }
        }
        //Should be Part of the Chart and Grid
        public void OnHitTest()
        {
            for (int i = 0; i < MainGrid.Children.Count; i++)
            {
                if (MainGrid.Children[i] is Chart)
                {
                    (MainGrid.Children[i] as Chart).HitTestEnabled = true;
                }
            }
        }

        /// <summary>
        /// Shows the element's context menu when it first loads.
        /// </summary>
        private IChartElements AddNewElement(IChartElements element)
        {
            return AddNewElement(element, true);
        }

        /// <summary>
        /// Overlay elements join MainChart; all others get their own chart row. The delete callback
        /// lets the element remove itself through Delete. Callers, not this method, record the
        /// element in the tag.
        /// </summary>
        private IChartElements AddNewElement(IChartElements element, bool ShowContextOnStartUp)
        {
            if (element.Overlay)
            {
                MainChart.Add((ChartElement)element);
            }
            else
            {
                AddNewChart(.3).Add((ChartElement)element);
            }
            element.delete = Delete;
            if (ShowContextOnStartUp)
            {
                // show context menu the first time it goes in (need to only be loaded once)
                bool first = true;
                (element as FrameworkElement).Loaded += delegate(object a, RoutedEventArgs b)
                {
                    if (first)
                    {
                        ShowContextMenu(element.GetContextMenu());
                        first = false;
                    }
                };
            }
            return element;
        }

        /// <summary>
        /// Creates the element through its parameterless constructor, adds it, loads it with the
        /// asset, shows its menu and records it. A volume sanity failure is reported to the user;
        /// any other failure is only logged. In both cases the element is deleted again.
        /// </summary>
        private void NewElementToChart(Type type, bool ShowContextOnStartUp)
        {
            IChartElements element = Activator.CreateInstance(type) as IChartElements;
            try
            {
                AddNewElement(element, false);
                element.Load(this.Asset);

                ShowContextMenu(element.GetContextMenu());
                AssetTag.ChartElements.Add((ChartElement)element);
            }
            catch (ChartSellaVik.Data.OHLC.VolumnSanityCheckFailedException e)
            {
                Message.Error(e.Message);
                Delete((ChartElement)element);
                return;
            }
            catch
            {
                Debug.WriteLine("DEBUG ChartBoard.NewELementToChart: Error creating and adding new element.");
                Delete((ChartElement)element);
                return;
            }
        }
        /// <summary>
        /// Refuses registered-only indicators for unregistered users. Any exception, including that
        /// refusal, is shown as an error and the indicator is deleted. Delete also copes when it
        /// was never added to the tag.
        /// </summary>
        private void NewIndicatorToChart(Indicator indicator, bool ShowContextOnStartUp)
        {
            try
            {
                if (indicator.indicator.Info.ForRegisteredOnly && ChartSellaVik.legal.Registration.IsRegistered == false)
                {
                    //I think this should never happen because all the buttons on the menu should be hidden
                    throw new Exception(indicator.indicator.Info.FullName + " is only available once you register!");
                }
                AddNewElement(indicator, false);
                indicator.Load(this.Asset);

                if (ShowContextOnStartUp)
                {
                    ShowContextMenu(indicator.GetContextMenu());
                }
                AssetTag.ChartElements.Add(indicator);
            }
            catch (Exception e)
            {
                Debug.WriteLine(e.Message);
                Message.Error(e.Message);
                Delete(indicator);
                return;
            }
        }

        /// <summary>
        /// Menu items pass a factory, so each click builds a new indicator instance.
        /// </summary>
        private void NewIndicatorToChart(Func<Indicator> create, bool ShowContextOnStartUp)
        {
            Indicator indicator = create();
            NewIndicatorToChart(indicator, ShowContextOnStartUp);
        }

        /// <summary>
        /// Hit testing is switched off and the figure is only remembered; it is added to a chart on
        /// the next left click.
        /// </summary>
        private void StartNewFigure(ChartFigure figure)
        {
            SetState(States.DrawingStage1);
            this.ChartFigure = figure;
        }

        /// <summary>
        /// The delete callback is set through the ChartFigure field, which OnMouseLeftDown has
        /// already set to this same figure.
        /// </summary>
        private void AddNewFigure(Chart chart, ChartFigure figure)
        {
            chart.Add(figure);
            (ChartFigure as IChartElements).delete = Delete;
            (Asset.Tag as AssetTag).ChartElements.Add((ChartElement)figure);
        }

        /// <summary>
        /// Menus only appear in Ok, so requests made during Loading or drawing are dropped. A menu
        /// already in the window grid is not shown twice.
        /// </summary>
        private void ShowContextMenu(Menu menu)
        {
            if (State == States.Ok)
            {
                if (Mother.MainGrid.Children.IndexOf(menu) != -1)
                {
                    return; //it doesn't need to be shown, it is already shown
                }
                menu.Show(Mother.MainGrid);
            }
        }

        private void HideContextMenu(Menu menu)
        {
            Mother.MainGrid.Children.Remove(menu);
        }

        /// <summary>
        /// Forces a redraw of every chart in the grid.
        /// </summary>
        public void RefreshAllCharts()
        {
            foreach (FrameworkElement fe in MainGrid.Children)
            {
                if (fe is Chart)
                {
                    ((Chart)fe).InvalidateVisual();
                }
            }
        }

        /// <summary>
        /// Handler for the asset's FinalDataChangedEvent. The redraw is passed through
        /// ThreadManager.Dispatch to reach the control's thread.
        /// </summary>
        public void RefreshAllCharts(object sender)
        {
            ThreadManager.Dispatch(this, new ThreadManager.NoParam(() => {
                Debug.WriteLine("Starting");
                RefreshAllCharts();
            }));
        }

        /// <summary>
        /// Removes the element from its chart and drops that chart's row once it holds no elements
        /// (DeleteChart keeps MainChart). It then removes the element from the tag and destroys it.
        /// The result is always 0.
        /// </summary>
        public int Delete(ChartElement ce)
        {
            Chart c = ce.ParentChart;
            //if the indicator is in a seperate chart, remove the chart.
            if (c != null)
            {
                c.Remove(ce);
                if (c.ChartElements.Count == 0)
                {
                    DeleteChart(c);
                }

            }
            AssetTag tag = (AssetTag)Asset.Tag;
            tag.ChartElements.Remove(ce);
            ce.Destroy();
            return 0;
        }

        /// <summary>
        /// Does nothing with no bars. The end is the last bar and the start lies the chosen span
        /// earlier, but never before the first bar. For example, with eight months of data, Year1
        /// starts at the first bar; Max always does.
        /// </summary>
        public void IntervalView(TimeInterval ti)
        {
            if (Asset.OHLC.Count == 0)
                return;
            DateTime last = Asset.OHLC.Time(Asset.OHLC.Count - 1);
            DateTime first = Asset.OHLC.Time(0);
            switch (ti)
            {
                case TimeInterval.Month1:
                    first = last.AddMonths(-1);
                    break;
                case TimeInterval.Month6:
                    first = last.AddMonths(-6);
                    break;
                case TimeInterval.Year1:
                    first = last.AddYears(-1);
                    break;
                case TimeInterval.Year2:
                    first = last.AddYears(-2);
                    break;
                case TimeInterval.Max:
                    break;
            }
            if (first < Asset.OHLC.Time(0))
            {
                first = Asset.OHLC.Time(0);
            }
            MainChart.LeftRight = new LeftRight(first, last);
        }
        
        /// <summary>
        /// Maps the button caption to an interval; any other caption does nothing.
        /// </summary>
        private void ZoomButton(object sender, RoutedEventArgs e)
        {
            switch ((sender as System.Windows.Controls.Button).Content.ToString())
            {
                case "1Y":
                    IntervalView(TimeInterval.Year1);
                    break;
                case "2Y":
                    IntervalView(TimeInterval.Year2);
                    break;
                case "1M":
                    IntervalView(TimeInterval.Month1);
                    break;
                case "6M":
                    IntervalView(TimeInterval.Month6);
                    break;
                case "Max":
                    IntervalView(TimeInterval.Max);
                    break;
            }
        }

        //This function creates the link in the indicator menu, it binds the link to the 
        //function the the ability to add the corresponding indicator.
        private void LoadMenuItem(string header, Func<Indicator> creation, MenuItem menu, bool ShowContext)
        {
            MenuItem mi = new MenuItem() { Header = header, Foreground = Brushes.Black };
            mi.Click += delegate(object sender, RoutedEventArgs e) {
                NewIndicatorToChart(creation, ShowContext);
            };
            //this will add it in alphabetical order
            for (int i = 0; i < menu.Items.Count; i++)
            {
                // Inserts before the first item whose header compares greater than or equal
                // (culture-aware string.Compare), so the menu stays alphabetical. For example,
                // "Aroon" goes before "Momentum". Every existing item must be a MenuItem for the
                // cast to work.
                if (string.Compare(header, ((MenuItem)menu.Items[i]).Header.ToString()) <= 0)
                {
                    menu.Items.Insert(i, mi);
                    return;
                }
            }

            menu.Items.Add(mi);
        }

        /// <summary>
        /// The last argument decides whether the indicator's context menu opens right after it is
        /// added.
        /// </summary>
        private void LoadMenus()
        {
            //Moving Averages
            LoadMenuItem("EMA - Exponential Moving Average", () => new Indicator(new EMA()), MovingAveragesMenu, true);
            LoadMenuItem("WMA - Weighted Moving Average", () => new Indicator(new WMA()), MovingAveragesMenu, true);
            LoadMenuItem("SMA - Simple Moving Average", () => new Indicator(new SMA()), MovingAveragesMenu, true);
            LoadMenuItem("VWATP - Volume Weighted Average Typical Price", () => new Indicator(new VWATP()), MovingAveragesMenu, true);

            //Bands
            LoadMenuItem("Bollinger Bands", () => new Indicator(new BollingerBands()), BandsMenu, true);
            LoadMenuItem("Average True Range Bands", () => new Indicator(new ATRBands()), BandsMenu, true);
            LoadMenuItem("Price Channel", () => new Indicator(new PriceChannel()), BandsMenu, true);
            LoadMenuItem("Keltner Channel", () => new Indicator(new KeltnerChannels()), BandsMenu, true);
            LoadMenuItem("SMA Envelope", () => new Indicator(new SMAEnvelope()), BandsMenu, true);

            //Volatility
            LoadMenuItem("Standard Deviation", () => new Indicator(new Stdev()), VolatilityMenu, true);
            LoadMenuItem("Average True Range", () => new Indicator(new ATR()), VolatilityMenu, true);

            //Momentum
            LoadMenuItem("TRIX", () => new Indicator(new TRIX()), MomentumMenu, true);
            LoadMenuItem("Full Stochastic", () => new Indicator(new FullStochastic()), MomentumMenu, true);
            LoadMenuItem("Momentum", () => new Indicator(new Momentum()), MomentumMenu, true);
            LoadMenuItem("Relative Strength Index", () => new Indicator(new RSI()), MomentumMenu, true);
            LoadMenuItem("Rate of Change", () => new Indicator(new ROC()), MomentumMenu, true);
            LoadMenuItem("Disparity Index", () => new Indicator(new DisparityIndex()), MomentumMenu, true);
            LoadMenuItem("Bolinger Band %B", () => new Indicator(new BollingerBandPercentB()), MomentumMenu, true);

            //Trend
            LoadMenuItem("Heikin-Ashi", () => new Indicator(new HeikinAshi()), TrendMenu, false);
            LoadMenuItem("Swings (Automatic)", () => new Indicator(new AutoSwing()), TrendMenu, false);
            LoadMenuItem("Swings", () => new Indicator(new Swings()), TrendMenu, true);
            LoadMenuItem("Average Directional Index", () => new Indicator(new ADX()), TrendMenu, true);
            LoadMenuItem("Moving Average Convergence-Divergence", () => new Indicator(new MACD()), TrendMenu, true);
            LoadMenuItem("Parabolic SAR", () => new Indicator(new PSAR()), TrendMenu, true);
            LoadMenuItem("Swings (Fractal)", () => new Indicator(new FractalSwings()), TrendMenu, true);
            LoadMenuItem("Aroon", () => new Indicator(new Aroon()), TrendMenu, true);

            //Volume
            LoadMenuItem("Force Index", () => new Indicator(new Force()), VolumeMenu, true);
            LoadMenuItem("On Balance Volume", () => new Indicator(new OBV()), VolumeMenu, true);
            LoadMenuItem("Volume", () => new Indicator(new Volume()), VolumeMenu, false);
            LoadMenuItem("Accumulation Distribution Line", () => new Indicator(new ADL()), VolumeMenu, false);
        }

        #region ChartFigures
        /// <summary>
        /// Each drawing button sets its cursor and enters DrawingStage1 with a new figure; the next
        /// left click places it.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            Cursor = HLineCur;
            HLine hline = new HorizontalLine();
            StartNewFigure(hline);
        }

        private void Button_Click_1(object sender, RoutedEventArgs e)
        {
            Cursor = VLineCur;
            VLine vline = new VerticalLine();
            StartNewFigure(vline);
        }

        /// <summary>
        /// Toggles figure locking and swaps the button caption to the opposite action.
        /// </summary>
        private void Button_Click_2(object sender, RoutedEventArgs e)
        {
            if (LockChartFigures)
            {
                LockChartFigures = false;
                (sender as System.Windows.Controls.Button).Content = "Lock Trendlines";
            }
            else
            {
                LockChartFigures = true;
                (sender as System.Windows.Controls.Button).Content = "Unlock Trendlines";
            }
        }

        private void Button_Click_3(object sender, RoutedEventArgs e)
        {
            Cursor = Cursors.UpArrow;
            StartNewFigure(new ChartElements.TrendLine());
        }

        private void Button_Click_4(object sender, RoutedEventArgs e)
        {
            Cursor = Cursors.UpArrow;
            StartNewFigure(new ChartElements.FibLines());
        }

        private void Button_Click_5(object sender, RoutedEventArgs e)
        {
            // Added at once as an indicator, without going through the drawing states.
            NewIndicatorToChart(new ChartElements.AutoTrendLines2(new Data.Indicator.AutoTrendLines2()), false);
        }
        private void EllipseButton_Click(object sender, RoutedEventArgs e)
        {
            Cursor = Cursors.UpArrow;
            StartNewFigure(new Ellipse());
        }

        private void RectangleButton_Click(object sender, RoutedEventArgs e)
        {
            Cursor = Cursors.UpArrow;
            StartNewFigure(new Rectangle());
        }

        private void TriangleButton_Click(object sender, RoutedEventArgs e)
        {
            Cursor = Cursors.UpArrow;
            StartNewFigure(new Triangle());
        }



        #endregion
        /// <summary>
        /// Hides each chart's y-axis hover label so it does not appear in a snapshot.
        /// </summary>
        private void HideAllyAxisMouseLabel()
        {
            foreach (FrameworkElement fe in MainGrid.Children)
            {
                if (fe is Chart)
                {
                    ((Chart)fe).YAxis.MouseLabelBorder.Visibility = Visibility.Hidden;
                }
            }
        }

        #region Images
        public void ToImage()
        {
            CornerRadius tempcr = MotherChartGridBorder.CornerRadius;

            Copyright.Visibility = Visibility.Visible;

            MotherChartGridBorder.CornerRadius = new CornerRadius(0);

            HideAllyAxisMouseLabel();

            MotherChartGridBorder.InvalidateMeasure();
            MotherChartGridBorder.InvalidateArrange();
            MotherChartGridBorder.InvalidateVisual();
            Copyright.InvalidateVisual();
            FrameworkElement fe = MotherChartGrid;
            
            int width = (int)fe.ActualWidth;
            int height = (int)fe.ActualHeight;
            RenderTargetBitmap renderTarget = new RenderTargetBitmap(width, height, 96d, 96d, PixelFormats.Pbgra32);
            renderTarget.Render(fe);
            // The bitmap that is saved comes from CreateBitmapFromVisual, which sizes it from the
            // content bounds.
            renderTarget = CreateBitmapFromVisual(fe);
            BitmapSource sourceimage = renderTarget;
            System.Windows.Forms.SaveFileDialog dialog = new System.Windows.Forms.SaveFileDialog();
            dialog.Filter = "PNG|*.png|Bitmap|*.bmp|JPEG|*.jpg";
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                if (dialog.FileName.ToLower().EndsWith(".bmp"))
                {
                    using (System.IO.FileStream fs = new System.IO.FileStream(dialog.FileName, System.IO.FileMode.Create))
                    {
                        BitmapEncoder encoder = new BmpBitmapEncoder();
                        encoder.Frames.Add(BitmapFrame.Create(sourceimage));
                        encoder.Save(fs);
                    }
                }
                if (dialog.FileName.ToLower().EndsWith(".jpg"))
                {
                    using (System.IO.FileStream fs = new System.IO.FileStream(dialog.FileName, System.IO.FileMode.Create))
                    {
                        BitmapEncoder encoder = new JpegBitmapEncoder() { QualityLevel = 100 };
                        encoder.Frames.Add(BitmapFrame.Create(sourceimage));
                        encoder.Save(fs);
                    }
                }
                if (dialog.FileName.ToLower().EndsWith(".png"))
                {
                    using (System.IO.FileStream fs = new System.IO.FileStream(dialog.FileName, System.IO.FileMode.Create))
                    {
                        BitmapEncoder encoder = new PngBitmapEncoder() { Interlace = PngInterlaceOption.Default };
                        encoder.Frames.Add(BitmapFrame.Create(sourceimage));
                        encoder.Save(fs);
                    }
                }
            }
            Copyright.Visibility = Visibility.Hidden;
            MotherChartGridBorder.CornerRadius = tempcr;
        }

        /// <summary>
        /// Sizes the bitmap from the visual's descendant bounds at 96 DPI, so one unit is one pixel
        /// and fractions are truncated, for example 800.6 × 400.2 gives 800 × 400. The visual is
        /// then painted through a VisualBrush placed at the origin.
        /// </summary>
        private RenderTargetBitmap CreateBitmapFromVisual(System.Windows.Media.Visual target)
        {
            Rect bounds = System.Windows.Media.VisualTreeHelper.GetDescendantBounds(target);
            RenderTargetBitmap renderTarget = new RenderTargetBitmap((int)(bounds.Width), (int)(bounds.Height), 96, 96, PixelFormats.Pbgra32);

            DrawingVisual dv = new DrawingVisual();
            using (DrawingContext ctx = dv.RenderOpen())
            {
                VisualBrush vb = new VisualBrush(target);
                ctx.DrawRectangle(vb, null, new Rect(new Point(), bounds.Size));
            }
            renderTarget.Render(dv);

            return renderTarget;
        }
        #endregion

        #region More Data
        /// <summary>
        /// Blocked for unregistered users. Otherwise the loading bar is shown and more history is
        /// fetched through ThreadManager.RunThread. An unchanged bar count tells the user there is
        /// no more data. Download failures go to the main window, and other errors are shown as
        /// messages.
        /// </summary>
        private void MoreDataButton_Click(object sender, RoutedEventArgs e)
        {
            if (!ChartSellaVik.legal.Registration.IsRegistered)
            {
                Message.Display("Getting more historical data is only avaliable in the registered version!");
                return;
            }
            AssetTag.StartLoading();
            ThreadManager.RunThread(delegate()
            {
                Thread.CurrentThread.Name = "ChartBoard Getting More Data Thread";
                try
                {
                    int orginalSize = Asset.OHLC.Count;
                    Program.LoadMorePrices(Asset);
                    if (Asset.OHLC.Count == orginalSize)
                    {
                        ThreadManager.Dispatch(this, delegate()
                        {
                            Message.Display("You have all the data.");
                        });
                    }
                }
                catch (SellaVik.DownloadFailedException)
                {
                    ThreadManager.Dispatch(Mother, delegate()
                    {
                        Mother.DownloadError();
                    });
                }
                catch (Exception ex)
                {
                    ThreadManager.Dispatch(this, delegate()
                    {
                        Message.Error(ex.Message);
                    });
                }
                finally
                {
                    // Runs on success and on failure alike, so the loading bar is always hidden
                    // again.
                    ThreadManager.Dispatch(this, delegate()
                    {
                        AssetTag.StopLoading();
                    });
                }
            });
        }
        #endregion

        /// <summary>
        /// Reloads prices in the background with the flag set to true. Back on the control's
        /// thread, every element on every chart is told its source changed before all charts are
        /// redrawn.
        /// </summary>
        private void ForcePriceUpdate()
        {
            AssetTag.StartLoading();
            ThreadManager.RunThread(delegate()
            {
                Thread.CurrentThread.Name = "ChartBoard Getting More Data Thread";
                try
                {
                    Program.LoadPrices(Asset, true);
                    ThreadManager.Dispatch(this, delegate()
                        {
                            foreach (FrameworkElement fe in MainGrid.Children)
                            {
                                if (fe is Chart)
                                {
                                    Chart ch = fe as Chart;
                                    foreach (ChartElement ce in ch.ChartElements)
                                    {
                                        ce.SourceChanged();
                                    }
                                }
                            }
                            RefreshAllCharts();
                        });
                    
                }
                catch (SellaVik.DownloadFailedException)
                {
                    ThreadManager.Dispatch(Mother, delegate()
                        {
                            Mother.DownloadError();
                        });
                }
                catch (Exception ex)
                {
                    ThreadManager.Dispatch(this, delegate()
                        {
                            Message.Error(ex.Message);
                        });
                }
                finally
                {
                    ThreadManager.Dispatch(this, delegate()
                    {
                        AssetTag.StopLoading();
                    });
                }
            });
        }
        #region Tab Menu Buttons
        /// <summary>
        /// TabIndex is the highlight marker: 0 for every button, 1 for the active one. All TabMenu
        /// children must be Buttons.
        /// </summary>
        private void ClearTabMenuHighlights()
        {
            foreach (Button b in TabMenu.Children)
            {
                b.TabIndex = 0;
            }
        }

        private void HighlightTabMenuButton(Button b)
        {
            ClearTabMenuHighlights();
            b.TabIndex = 1;
        }

        /// <summary>
        /// Clicking the button of the tab that is already open collapses the tab panel and clears
        /// the highlight; otherwise it opens that tab.
        /// </summary>
        private void ActivateTab(Button b, TabItem t)
        {
            if (t.IsSelected)
            {
                TabBorder.Visibility = Visibility.Collapsed;
                ClearTabMenuHighlights();
                t.IsSelected = false;
            }
            else
            {
                TabBorder.Visibility = Visibility.Visible;
                t.IsSelected = true;
                HighlightTabMenuButton(b);
            }

        }

        private void Button_Click_6(object sender, RoutedEventArgs e)
        {
            ActivateTab(DrawingToolsButton, DrawingToolsTab);
        }

        private void Button_Click_7(object sender, RoutedEventArgs e)
        {
            ActivateTab(TechnicalsButton, TechnicalsTab);
        }

        private void AssetTabButton_Click(object sender, RoutedEventArgs e)
        {
            ActivateTab(AssetTabButton, AssetTab);
        }

        private void Button_Click_9(object sender, RoutedEventArgs e)
        {
            ActivateTab(ChartTypeTabButton, ChartTypeTab);
        }

        private void Button_Click_11(object sender, RoutedEventArgs e)
        {
            ActivateTab(ForecastersTabButton, ForecastersTab);
        }
        #endregion

        #region Chart Type Handeling

        /// <summary>
        /// Switches the first candlestick on MainChart to line drawing.
        /// </summary>
        private void Button_Click_8(object sender, RoutedEventArgs e)
        {
            foreach (FrameworkElement fe in MainChart.ChartElements)
            {
                if (fe is Viz.Candlestick)
                {
                    (fe as Viz.Candlestick).IsLine = true;
                    fe.InvalidateVisual();
                    break;
                }
            }
        }
        private void Button_Click_10(object sender, RoutedEventArgs e)
        {
            DisplayAsCandleStick();
        }

        /// <summary>
        /// Switches back to candles only while PercentEmptyCandles is below .9; at 0.95, for
        /// example, the user is told high and low data is missing.
        /// </summary>
        private void DisplayAsCandleStick()
        {
            Debug.WriteLine("Percent of empty candles: " + Asset.OHLC.PercentEmptyCandles);
            if (Asset.OHLC.PercentEmptyCandles < .9)
            {
                foreach (FrameworkElement fe in MainChart.ChartElements)
                {
                    if (fe is Viz.Candlestick)
                    {
                        (fe as Viz.Candlestick).IsLine = false;
                        fe.InvalidateVisual();
                        break;
                    }
                }
            }
            else
            {
                Message.Display("High and low information is not available for " + Asset.Name + ".");
            }
        }

        private void Button_Click_14(object sender, RoutedEventArgs e)
        {
            // Changes the asset's bar period; the Daily button below switches back.
            Asset.OHLC.ChangePeriod(Periods.Weekly);
        }

        private void Button_Click_15(object sender, RoutedEventArgs e)
        {
            Asset.OHLC.ChangePeriod(Periods.Daily);
        }
        #endregion

        private void Button_Click_12(object sender, RoutedEventArgs e)
        {
            NewIndicatorToChart(new Indicator(new IntervalForecaster()), true);
        }

        private void Button_Click_13(object sender, RoutedEventArgs e)
        {
            NewElementToChart(typeof(ChartElements.SwingForecaster), true);
        }

        private void Button_Click_16(object sender, RoutedEventArgs e)
        {
            NewIndicatorToChart(new Indicator(new IntervalForecaster3()), true);
        }

        private void SnapshotButton_Click(object sender, RoutedEventArgs e)
        {
            ToImage();
        }

        private void ForceUpdateButton_Click(object sender, RoutedEventArgs e)
        {
            ForcePriceUpdate();
        }

        /// <summary>
        /// Deletes every recorded element except the main candlestick. It iterates over a copy
        /// because Delete removes items from the tag list. The time taken is written to the debug
        /// output.
        /// </summary>
        private void Button_Click_17(object sender, RoutedEventArgs e)
        {
            DateTime start = Helper.Timer.Start;
            AssetTag tag = AssetTag;
            List<ChartElement> ces = tag.ChartElements.GetRange(0, tag.ChartElements.Count);
            foreach (ChartElement ce in ces)
            {
                if (ce != AssetTag.Main)
                {
                    Delete(ce);
                }
            }
            Debug.WriteLine("Total time to delete: " + Helper.Timer.Stop(start));
        }
        /// <summary>
        /// Ignored when no asset or tag is set. Otherwise the loading bar is shown, prices are
        /// reloaded in a background worker with the flag set to false, and the bar is hidden again
        /// when the worker completes. Visibility changes go through Dispatch, since this event is
        /// raised by SellaVik rather than by the UI.
        /// </summary>
        private void OnUpdateFromServer()
        {
            if (Asset == null || AssetTag == null)
            {
                return;
            }

            ThreadManager.Dispatch(this, delegate()
            {
                AssetTag.Visibility = System.Windows.Visibility.Visible;
            });
            
            ThreadManager.RunBackgroundWorker(delegate(object a, System.ComponentModel.DoWorkEventArgs b)
            {
                Debug.WriteLine("Chartboard loading prices after update from server!");
                Program.LoadPrices(Asset, false);
            }, delegate(object a, System.ComponentModel.RunWorkerCompletedEventArgs b)
            {
                ThreadManager.Dispatch(this, delegate()
                {
                    AssetTag.Visibility = System.Windows.Visibility.Collapsed;
                });
            }, null);
        }
    }
}
