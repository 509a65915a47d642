/*
 * A WPF chart control that draws ChartElements on a canvas through a view transform mapping data
 * coordinates to screen pixels. The constructor applies a template from ChartStyle.xaml, which
 * fills the part fields before any other setup uses them. A left-drag pans, the wheel zooms, and
 * each mouse move hit-tests elements and legend rows. OnRender draws nothing itself. It re-fits
 * the transform to the canvas size and, optionally, to the elements' Y range, then invalidates the
 * axis grid and every element. ChartElements and Legend.Children must stay index-aligned, because
 * HitTest reads the legend row with the element's index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ChartSellaVik.Viz
{
    [TemplatePart(Name = "PART_ChartBorder", Type = typeof(Border))]
    [TemplatePart(Name = "PART_LegendBox", Type = typeof(StackPanel))]
    [TemplatePart(Name = "PART_YAxis", Type = typeof(YAxis))]
    [TemplatePart(Name = "PART_XAxis", Type = typeof(XAxis))]
    [TemplatePart(Name = "PART_ContentsGrid", Type = typeof(Grid))]
    [TemplatePart(Name = "PART_Children", Type = typeof(Canvas))]
    [System.Windows.Markup.ContentProperty("Children")]
    public class Chart : ContentControl
    {
        private Grid contentsGrid;
        public Canvas Canvas { get; set; }
        /// <summary>
        /// The Y-flip matrix is applied once, on the first render, and this flag records that.
        /// </summary>
        private bool isMatrixInit = false;
        public StackPanel Legend { get; set; }
        /// <summary>
        /// The last recorded mouse position in canvas pixels; Pan measures each drag step from it.
        /// </summary>
        private Point mousepos;
        public AxisGrid axisGrid;

        public Transform Matrix
        {
            get { return View.Transform; }
            set { View.Transform = value; }
        }
        public ViewMatrix View { get; private set; }

        /// <summary>
        /// The time of the last pan or zoom; hit testing pauses for 100 ms after it.
        /// </summary>
        private DateTime hold = DateTime.Now;
        public ChartElement HighlightedElement { get; set; }

        public Brush Background
        {
            get { return contentsGrid.Background; }
            set { contentsGrid.Background = value; }
        }

        public UIElementCollection Children
        {
            get { return contentsGrid.Children; }
        }

        public List<ChartElement> ChartElements { get; private set; }

        private DateTime LastMouseMove = DateTime.MinValue;

        public string Text { get; set; }

        /// <summary>
        /// Window is the data-space rectangle currently visible, and OrigWindow is the canvas pixel
        /// size at the last SetWindowData. Both are refreshed only during rendering or
        /// auto-ranging.
        /// </summary>
        public Rect Window { get; private set; }
        public Rect OrigWindow { get; private set; }
        public bool AutoRangeY { get; set; }
        public bool HitTestEnabled { get; set; }
        public Border Border { get; private set; }
        public bool HandleUserPanning { get; set; }
        public bool HandleUserZooming { get; set; }

        private LeftRight leftright;
        public Chart other;
        public LeftRight LeftRight
        {
            get
            {
                // Built from Window, so the value reflects the last render, not a pan that is
                // still pending.
                return new LeftRight(this.Window.Left, this.Window.Right);
            }
            set
            {
                leftright = value;
                // The view is adjusted only when the edges differ. The change is run through
                // TaskAfterRenders and followed by a redraw.
                if (value.Left != this.Window.Left || value.Right != this.Window.Right)
                {
                    Action action = () =>
                    {
                        View.AdjustLeftRight(value);

                        this.InvalidateVisual();
                    };

                    TaskAfterRenders(action);
                }
            }
        }

        private XAxis xaxis;
        public XAxis XAxis
        {
            get { return xaxis; }
            private set
            {
                xaxis = value;
                xaxis.ParentChart = this;
            }
        }

        private YAxis yaxis;
        public YAxis YAxis
        {
            get { return yaxis; }
            private set
            {
                yaxis = value;
                yaxis.ParentChart = this;
            }
        }

        public Chart()
        {
            // This must come first: Canvas and contentsGrid are only set once the template is
            // applied, and the Background setter and later lines use them.
            UpdateUIParts();

            this.ClipToBounds = true;

            View = new ViewMatrix(this);
            HandleUserPanning = true;
            HandleUserZooming = true;
            ChartElements = new List<ChartElement>();
            AutoRangeY = false;
            HitTestEnabled = true;
            // A fully transparent brush rather than none, so empty areas of the grid still receive
            // the mouse events wired below.
            Background = new SolidColorBrush(Color.FromArgb(0, 255, 255, 255));
            MinHeight = 10;
            MinWidth = 10;
            Canvas.MinHeight = 10;
            Canvas.MinWidth = 10;

            axisGrid = new AxisGrid();
            axisGrid.ParentChart = this;
            
            // The grid is inserted at index 0 so that it sits under every element added to the
            // canvas later.
            Canvas.Children.Insert(0, axisGrid);

            this.Loaded += new RoutedEventHandler(OnLoaded);

            contentsGrid.MouseUp += new MouseButtonEventHandler(OnMouseUp);
            contentsGrid.MouseWheel += new MouseWheelEventHandler(OnMouseWheel);
            contentsGrid.MouseDown += new MouseButtonEventHandler(OnMouseDown);
            contentsGrid.MouseMove += new MouseEventHandler(OnMouseMove);
            MouseLeave += new MouseEventHandler(OnMouseLeave);
        }

        public void TaskAfterRenders(Action a)
        {
            // Invoke blocks until the action runs at Loaded priority, so queued work of higher
            // priority, such as rendering, is processed first.
            Dispatcher.Invoke(a, System.Windows.Threading.DispatcherPriority.Loaded);
        }

        public void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Elements added before loading went only into ChartElements and the legend. Here each
            // one is moved onto the canvas, and any failure to detach it from a previous panel is
            // ignored.
            foreach (ChartElement ce in ChartElements)
            {
                if (ce.Parent != null)
                {
                    try
                    {
                        (ce.Parent as Panel).Children.Remove(ce);
                    }
                    catch
                    {
                    }
                }
                Canvas.Children.Add(ce);
            }
        }

        public void OnMouseWheel(object sender, MouseWheelEventArgs e)
        {
            if (HandleUserZooming)
            {
                // Only the sign of the delta counts, so every wheel event zooms by one 0.2 step,
                // whatever its size.
                Zoom(Math.Sign(e.Delta));
            }
        }

        public void OnMouseUp(object sender, MouseButtonEventArgs e)
        {
        }

        public void OnMouseDown(object sender, MouseButtonEventArgs e)
        {
        }

        public void OnMouseMove(object sender, MouseEventArgs e)
        {
            if (HandleUserPanning)
            {
                Pan();
                // The position is recorded even when no button is pressed, so the first step of a
                // new drag is measured from the last move rather than from an old point.
                RecordMousePosition();
            }

            HitTest();
        }

        public void OnMouseLeave(object sender, MouseEventArgs e)
        {
            foreach (ChartElement ce in ChartElements)
            {
                ce.Highlight = false;
            }
        }

        public void HitTest()
        {
            if (!HitTestEnabled)
                return;
            // Hit testing is skipped within 100 ms of a pan or zoom, which HoldExtras marks.
            if (OnHold())
                return;
            HighlightedElement = null;
            var legendhit = false;
            // The mouse point is converted into data coordinates before distances are measured.
            var pClick = View.PointFromScreen(Mouse.GetPosition(Canvas));
            var mindist = Double.MaxValue;
            // Scans from the last element to the first and clears every highlight. A hovered
            // legend row wins outright. Otherwise the nearest element within distance 20 is
            // chosen, and once a ChartFigure is chosen, later non-figures are ignored.
            for (int i = ChartElements.Count - 1; i >= 0; --i)
            {
                ChartElements[i].Highlight = false;

                // Assumes Legend.Children holds one row per element in the same order, which Add,
                // Remove and Clear keep.
                if (Legend.Children[i].IsMouseOver)
                {
                    HighlightedElement = ChartElements[i];
                    legendhit = true;
                }

                double distance = ChartElements[i].MouseDistance(pClick);
                if (distance <= 20)
                {
                    // A non-figure cannot replace a chosen ChartFigure, but a figure can replace
                    // anything. In both cases it must also be nearer than the best distance so
                    // far, which every candidate shares.
                    if (HighlightedElement == null || !(HighlightedElement is ChartFigure) || ChartElements[i] is ChartFigure)
                    {
                        if (distance < mindist)
                        {
                            mindist = distance;
                            if (!legendhit) HighlightedElement = ChartElements[i];
                        }
                    }
                }
            }
            if (HighlightedElement != null) HighlightedElement.Highlight = true;
        }

        private void UpdateUIParts()
        {
            ResourceDictionary resources = new ResourceDictionary();
            // A relative resource URI. ApplyTemplate then runs OnApplyTemplate synchronously, so
            // the parts are ready when the constructor continues.
            resources.Source = new Uri(@"\Viz\ChartStyle.xaml", UriKind.Relative);
            this.Style = (System.Windows.Style)resources["defaultChartStyle"];
            Template = (ControlTemplate)resources["defaultChartTemplate"];
            ApplyTemplate();
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            Canvas = GetPart<Canvas>("PART_Children");
            contentsGrid = GetPart<Grid>("PART_ContentsGrid");
            XAxis = GetPart<XAxis>("PART_XAxis");
            YAxis = GetPart<YAxis>("PART_YAxis");
            Border = GetPart<Border>("PART_ChartBorder");
            Legend = GetPart<StackPanel>("PART_LegendBox");
            this.Content = contentsGrid;
            this.AddLogicalChild(contentsGrid);
        }

        private T GetPart<T>(string name)
        {
            // Returns null if the template has no part of that name; the cast does not fail for
            // null.
            return (T)Template.FindName(name, this);
        }

        protected override void OnRender(DrawingContext dc)
        {
            // The order matters: the Y flip first, then the rescale for a size change against the
            // previous OrigWindow, then the Y auto-range, which reads the updated transform.
            LoadMatrix();
            AdjustForWindowSize();
            AdjustForYRange();
            
            axisGrid.InvalidateVisual();
            foreach (ChartElement ce in ChartElements)
            {
                ce.InvalidateVisual();
            }
        }

        private void LoadMatrix()
        {
            if (!isMatrixInit)
            {
                // Flips the Y axis so that data Y grows upward: y maps to height minus y, so with
                // a height of 400 data y 0 lands at pixel 400 and y 400 at pixel 0.
                View.MatrixModify(new MatrixTransform(1, 0, 0, -1, 0, Canvas.ActualHeight));
                isMatrixInit = true;
            }
        }

        public Point PointToScreen(Point point)
        {
            return (View.PointToScreen(point));
        }

        public void Add(ChartElement ce)
        {
            ChartElements.Add(ce);
            ce.SetParentChart(this);
            Legend.Children.Add(new LegendItem(ce));
            // Before loading, the element is put on the canvas by OnLoaded instead. The legend row
            // is added either way, to keep the indices aligned.
            if (IsLoaded)
            {
                Canvas.Children.Add(ce);
                InvalidateVisual();
            }
        }

        public void Remove(ChartElement ce)
        {
            ChartElements.Remove(ce);
            Canvas.Children.Remove(ce);
            try
            {
                int toRemove = -1;
                // Finds the legend row whose LegendItem wraps this element; any exception during
                // the search is ignored and the legend is left as it is.
                for (int i = 0; i < Legend.Children.Count; ++i)
                {

                    if (((LegendItem)(Legend.Children[i])).ChartElement == ce)
                    {
                        toRemove = i;
                    }
                }
                if (toRemove != -1)
                {
                    Legend.Children.RemoveAt(toRemove);
                }
            }
            catch
            {
            }
        }

        private void HoldExtras()
        {
            // Starts the 100 ms pause on hit testing and drops the current highlight, so nothing
            // stays lit during a pan or zoom.
            hold = DateTime.Now;
            if (HighlightedElement != null) HighlightedElement.Highlight = false;
            HighlightedElement = null;
        }

        private bool OnHold()
        {
            return (DateTime.Now - hold).TotalMilliseconds < 100;
        }

        public Point GetMousePosition()
        {
            return Mouse.GetPosition(Canvas);
        }

        public void RecordMousePosition()
        {
            mousepos = GetMousePosition();
        }

        public void RecordMousePosition(Point p)
        {
            mousepos = p;
        }

        /// <summary>
        /// Dependency property of whether the pan ran into the left extremity of the chart
        /// </summary>
        public static DependencyProperty ExcessRightPanProperty = DependencyProperty.Register(
            "ExcessRightPan", typeof(bool), typeof(Chart), new PropertyMetadata(false));

        /// <summary>
        /// Determines whether the pan ran into the left extremity of the chart
        /// </summary>
        public bool ExcessRightPan
        {
            get
            {
                return (bool)GetValue(ExcessRightPanProperty);
            }
            set
            {
                SetValue(ExcessRightPanProperty, value);
            }
        }

        public void Pan()
        {
            if (Mouse.LeftButton == MouseButtonState.Pressed)
            {
                Point mousenow = GetMousePosition();

                // Only moves made with the left button down pan the view; this also resets the
                // pause on hit testing.
                HoldExtras();

                View.Pan(mousenow.X - mousepos.X, mousenow.Y - mousepos.Y);

                // we don't want to pan farther left than the elements' left; more than a point is excessive
                bool isExcessPan = ((mousenow.X - mousepos.X) >= 0 && LeftRight.Left <= GetElementsLeftRight().Left + 1);
                // True when the drag moves right and the visible left edge is within 1 unit of the
                // leftmost element edge. For example, elements starting at 100, a window left of
                // 100.5 and a drag of +3 pixels give true.
                if (isExcessPan)
                {
                    ExcessRightPan = true;
                }
                else
                {
                    ExcessRightPan = false;
                }

                mousepos = mousenow;

                LastMouseMove = DateTime.Now;

                InvalidateVisual();
            }
        }

        public void Zoom(int direction)
        {
            HoldExtras();

            // Zooms by 0.2 per step around the mouse position in canvas pixels, and holds hit
            // testing as panning does.
            View.Zoom(direction * .2, Mouse.GetPosition(Canvas));

            InvalidateVisual();
        }

        private void AdjustForWindowSize()
        {
            // A height of zero means SetWindowData has not run yet, so the first render only
            // records the size. Later renders scale by the size ratio: a canvas growing from
            // 400×300 to 800×300 gives an xScale of 2 and a yScale of 1.
            if (OrigWindow.Height != 0)
            {
                var new_window = new Rect(0, 0, Canvas.ActualWidth, Canvas.ActualHeight);
                var old_window = OrigWindow;
                var yScale = new_window.Bottom / old_window.Bottom;
                var xScale = new_window.Right / old_window.Right;
                View.Scale(xScale, yScale);
            }
            SetWindowData();
        }

        /// <summary>
        /// Tests whether the provided value is some kind of number we shouldn't fuss over
        /// </summary>
        /// <param name="d">A number to test</param>
        /// <returns>Returns true iff the value is not infinity or NaN and it's within limits</returns>
        private bool IsFinite(double d)
        {
            // MinValue and MaxValue are also excluded because AdjustForYRange uses them as the "no
            // value found" sentinels.
            if (!Double.IsInfinity(d) && !Double.IsNaN(d) && d > Double.MinValue && d < Double.MaxValue)
                return true;
            return false;
        }

        private void AdjustForYRange()
        {
            if (AutoRangeY)
            {               
                // FilterPoints runs first so that each element's Max and Min are current before
                // they are merged across elements.
                double top = Double.MinValue, bottom = Double.MaxValue;
                foreach (ChartElement ce in ChartElements)
                {
                    ce.FilterPoints();
                    if (IsFinite(ce.Max))
                        top = Math.Max(ce.Max, top);

                    if (IsFinite(ce.Min))
                        bottom = Math.Min(ce.Min, bottom);
                }

                // check if there was a valid calculation of top and bottom values
                if (top == Double.MinValue || bottom == Double.MaxValue)
                    return;

                // Moves the view so that the data top lands at screen Y 0.
                var topScreenY = PointToScreen(new Point(0, top)).Y;

                View.Translate(0, -topScreenY);
                topScreenY = PointToScreen(new Point(0, top)).Y;

                var bottomScreenY = PointToScreen(new Point(0, bottom)).Y;

                // Scaling is skipped when the top and bottom land on the same pixel, because there
                // is no span to fit.
                if (Math.Round(topScreenY) != Math.Round(bottomScreenY))
                {
                    // The factor is 90% of the height divided by the bottom's screen Y: a height
                    // of 400 with the bottom at 500 gives 360/500 = 0.72.
                    var yscalar = (Canvas.ActualHeight - Canvas.ActualHeight * 0.1) / bottomScreenY;
                    View.Scale(1, yscalar);
                }

                // A downward shift of 5% of the height, leaving a margin above the top.
                View.Translate(0, Canvas.ActualHeight * .05);

                SetWindowData();
            }
        }

        private void SetWindowData()
        {
            OrigWindow = new Rect(0, 0, Canvas.ActualWidth, Canvas.ActualHeight);
            // The inverse transform maps the canvas pixel bounds back into the data-space
            // rectangle they show.
            Window = View.Transform.Inverse.TransformBounds(new Rect(0, 0, Canvas.ActualWidth, Canvas.ActualHeight));
        }

        public LeftRight GetElementsLeftRight()
        {
            // NaN edges are skipped. With no elements the result keeps its sentinels, so Left is
            // MaxValue and Right is MinValue.
            double r = Double.MinValue, l = Double.MaxValue;
            foreach (ChartElement ce in ChartElements)
            {
                if (!Double.IsNaN(ce.Left))
                    l = Math.Min(ce.Left, l);
                if (!Double.IsNaN(ce.Right))
                    r = Math.Max(ce.Right, r);
            }
            return new LeftRight(l, r);
        }

        public void Clear()
        {
            // The axis grid is not in ChartElements, so it stays on the canvas.
            foreach (ChartElement ce in ChartElements)
            {
                Canvas.Children.Remove(ce);
            }
            Legend.Children.Clear();
            ChartElements.Clear();
        }
    }

    /// <summary>
    /// Holds M11, M12 and OffsetX as given to the constructor.
    /// </summary>
    public struct XAxisData
    {
        public double OffsetX;
        public double M11;
        public double M12;
        public XAxisData(double _M11, double _M12, double _OffsetX)
        {
            M11 = _M11;
            M12 = _M12;
            OffsetX = _OffsetX;
        }
    }
}
