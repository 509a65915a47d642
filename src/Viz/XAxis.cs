/*
 * Draws a date axis strip under a chart. It draws a baseline, a tick and label for each X tick of
 * the parent chart's grid, and a floating date label that follows the mouse over the chart. X
 * values are chart coordinates: HideWeekend.ExpandToDateTime turns them into dates and
 * ParentChart.View maps them to screen positions. ParentChart must be set before rendering because
 * OnRender reads its grid and view, and setting it moves the mouse handlers to the new chart.
 * Height follows TextSize and Display.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ChartSellaVik.Viz
{
    public class XAxis : Canvas
    {
        Chart parentchart;
        public Chart ParentChart
        {
            get { return parentchart; }
            // Handlers are removed from the old chart before they are attached to the new one, so
            // each event is handled once. A null value throws when the handlers are attached.
            set
            {
                if (parentchart != null)
                {
                    parentchart.MouseMove -= MouseMove;
                    parentchart.MouseLeave -= MouseLeave;
                }
                parentchart = value;
                parentchart.MouseMove += MouseMove;
                parentchart.MouseLeave += MouseLeave;
            }
        }

        int textsize;
        public int TextSize
        {
            get { return textsize; }
            set
            {
                textsize = value;
                SetHeight();
                // A size change needs a new height and a redraw, since labels are drawn at
                // textsize.
                InvalidateVisual();
            }
        }
        int tickheight = 10;

        void SetHeight()
        {
            if (!display)
            {
                Height = 0;
                return;
            }
            // Tick, text line and a 2-pixel margin: with the defaults, 10 + 10 + 2 = 22.
            Height = tickheight + textsize + 2;
        }

        bool display = true;
        public bool Display
        {
            get { return display; }
            set
            {
                display = value;
                SetHeight();
            }
        }

        public XAxis()
        {
            textsize = 10;

            SetHeight();

            // Labels centered on ticks near the edges would spill outside, so clipping cuts them
            // at the bounds.
            ClipToBounds = true;

            MouseLabelBorder.Child = MouseLabel;
            Children.Add(MouseLabelBorder);

            // Aliased edges keep the 1-pixel tick lines sharp instead of blurred across two
            // pixels.
            SetValue(RenderOptions.EdgeModeProperty, EdgeMode.Aliased);
        }

        Border MouseLabelBorder = new Border()
        {
            HorizontalAlignment = HorizontalAlignment.Left,
            CornerRadius = new CornerRadius(5),
            Padding = new Thickness(5),
            Background = new SolidColorBrush(Colors.Black) { Opacity = .5 },
            Visibility = Visibility.Collapsed,
            Width = 150,
        };
        Label MouseLabel = new Label
        {
            Content = "",
            Foreground = Brushes.White,
            Padding = new Thickness(0),
            HorizontalContentAlignment = HorizontalAlignment.Center,
        };


        protected override void OnRender(DrawingContext dc)
        {
            if (!Display)
                return;

            if (ParentChart.axisGrid.XTicks == null)
                return;

            Pen pen = new Pen(ParentChart.axisGrid.TickBrush, 1);
            pen.Freeze();
            // The baseline runs along the bottom edge, and the ticks hang from the top.
            dc.DrawLine(pen, new Point(0, ActualHeight), new Point(ActualWidth, ActualHeight));

            String Text = "";
            DateTime Last = DateTime.MinValue;
            bool monthwrote = false;

            for (int i = 0; i < ParentChart.axisGrid.XTicks.Count; i++)
            {
                double x = ParentChart.axisGrid.XTicks[i];
                // NaN ticks are skipped without updating Last.
                if (Double.IsNaN(x))
                    continue;

                DateTime Date = HideWeekend.ExpandToDateTime(x);

                x = ParentChart.View.XToScreen(x);

                ParentChart.axisGrid.TextBrush.Freeze();
                dc.DrawLine(new Pen(ParentChart.axisGrid.TickBrush, 1), new Point(x, 0), new Point(x, tickheight));

                // Each label is chosen by comparing with the previous tick's date. The first tick
                // and any new year show the year. The first tick of a new month, or any tick
                // before a month was written, shows MMM on day 1 and MMM dd otherwise. A new day
                // shows dd, and the same day shows the time. Example with daily ticks on Jan 30,
                // Jan 31, Feb 1 and Feb 2 of one year: the year, Jan 31, Feb, 02.
                if (i == 0)
                {
                    Text = Date.Year.ToString();
                    Last = Date;
                }
                else
                {
                    if (Date.Year != Last.Year)
                        Text = Date.Year.ToString();
                    else if ((Date.Month != Last.Month || !monthwrote) && Date.Day == 1)
                    {
                        Text = Date.ToString("MMM");
                        monthwrote = true;
                    }
                    else if (Date.Month != Last.Month || !monthwrote)
                    {
                        Text = Date.ToString("MMM dd");
                        monthwrote = true;
                    }
                    else if (Date.Date != Last.Date)
                        Text = Date.ToString("dd");
                    else
                        Text = Date.ToString("HH:mm");
                }

                Last = Date;

                // The current thread's culture sets the month names; the text is centered on the
                // tick, with its top textsize + 2 above the bottom.
                FormattedText formattedText = new FormattedText(Text, System.Threading.Thread.CurrentThread.CurrentCulture, FlowDirection.LeftToRight, new Typeface("Serif"), textsize, ParentChart.axisGrid.TextBrush);

                dc.DrawText(formattedText, new Point(x - formattedText.Width / 2, ActualHeight - textsize - 2));
            }
        }

        /// <summary>
        /// Measures the literal sample text, padded with spaces, rather than a real date, as a
        /// typical label width at the current text size.
        /// </summary>
        public double AverageLabelWidth()
        {
            // less than ideal, but...
            FormattedText formattedText = new FormattedText(" MMM dd ", System.Threading.Thread.CurrentThread.CurrentCulture, FlowDirection.LeftToRight, new Typeface("Serif"), textsize, null);
            return formattedText.Width;
        }

        void MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            MouseLabelBorder.Visibility = Visibility.Visible;


            ViewMatrix matrix = ParentChart.View;

            double x;
            DateTime Date;
            String Text;

            Point input = e.GetPosition(this);
            // Only the mouse X matters: it is mapped back to chart units, then to a date shown in
            // the culture's short date format.
            Point chartPoint = matrix.PointFromScreen(new Point(input.X, 0));

            x = chartPoint.X;

            Date = HideWeekend.ExpandToDateTime(x);

            Text = Date.ToString("d");

            MouseLabel.Content = Text;

            // Centers the box on the pointer using the label's current ActualWidth.
            MouseLabelBorder.Margin = new Thickness(e.GetPosition(this).X - MouseLabel.ActualWidth / 2, 0, 0, 0);
        }
        void MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            MouseLabelBorder.Visibility = Visibility.Collapsed;
        }



        /// <summary>
        /// Builds a glyph run whose text is centered horizontally on loc.X, with loc.Y as the top
        /// of the line; returns null when the typeface has no glyph data. Advance widths are in em
        /// units, so each is scaled by textsize: an advance of 0.5 at size 10 is 5 units.
        /// </summary>
        private GlyphRun BuildGlyphRun(string text, Point loc)
        {
            GlyphRun glyphRun = null;

            Typeface typeface = new Typeface("Segoe UI");
            GlyphTypeface glyphTypeface;

            if (typeface.TryGetGlyphTypeface(out glyphTypeface))
            {
                glyphRun = new GlyphRun();
                ((System.ComponentModel.ISupportInitialize)(glyphRun)).BeginInit();

                glyphRun.GlyphTypeface = glyphTypeface;
                glyphRun.FontRenderingEmSize = textsize;

                char[] characters = text.ToCharArray();
                glyphRun.Characters = characters;

                ushort[] glyphIndexes = new ushort[characters.Length];
                double[] advanceWidths = new double[characters.Length];

                double totalWidth = 0;

                for (int n = 0; n < characters.Length; n++)
                {
                    int unicode = characters[n];
                    ushort glyphIndex = glyphTypeface.CharacterToGlyphMap[unicode];
                    double width = glyphTypeface.AdvanceWidths[glyphIndex];

                    glyphIndexes[n] = glyphIndex;
                    advanceWidths[n] = width * textsize;
                    totalWidth += width * textsize;
                }

                glyphRun.GlyphIndices = glyphIndexes;
                glyphRun.AdvanceWidths = advanceWidths;
                glyphRun.BaselineOrigin = new Point(loc.X - totalWidth / 2, loc.Y + glyphTypeface.Baseline * textsize);
                ((System.ComponentModel.ISupportInitialize)(glyphRun)).EndInit();
            }

            return glyphRun;
        }
    }
}
