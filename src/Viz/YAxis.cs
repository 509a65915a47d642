/*
 * Vertical price axis drawn beside a chart. OnRender reads tick values from
 * ParentChart.axisGrid.YTicks, maps them to pixels with ParentChart.View.YToScreen, and draws a
 * line and a formatted label for each tick. While the mouse moves over the parent chart, a
 * floating label shows the value at the pointer's height through YFromScreen. Width follows
 * TextSize and Display. ParentChart must be set before rendering or mouse events, since both read
 * through it. Values of at least a million or a billion in magnitude are shortened with M and B
 * suffixes.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System;
using ChartSellaVik.Helper;
using System.Threading;

namespace ChartSellaVik.Viz
{
    public class YAxis : Canvas
    {

        #region Properties

        int tickwidth = 10;
        Chart parentchart;
        private int textsize;

        public Chart ParentChart
        {
            get { return parentchart; }
            set
            {
                // Detaches the old chart's handlers first, so a replaced chart stops updating this
                // axis and the handlers are not added twice.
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

        public int TextSize
        {
            get { return textsize; }
            set { 
                textsize = value;
                SetWidth();
                // TextSize sets both the width and the label font size in OnRender, so the axis is
                // resized and redrawn.
                InvalidateVisual();
            }
        }

        private void SetWidth()
        {
            if (!display)
            {
                this.Width = 0;
                return;
            }
            // Width is the tick length plus six times the text size: with TextSize 16 it is 10 +
            // 16 × 6 = 106. It is 0 when hidden.
            this.Width = tickwidth + textsize * 6;
        }

        bool display = true;
        public bool Display
        {
            get { return display; }
            set
            {
                display = value;
                SetWidth();
            }
        }

        #endregion

        #region Fields

        public Border MouseLabelBorder = new Border()
        {
            VerticalAlignment = VerticalAlignment.Top,
            CornerRadius = new CornerRadius(5),
            Padding = new Thickness(5),
            Background = new SolidColorBrush(Colors.Black) { Opacity = .5 },
            Visibility = System.Windows.Visibility.Hidden
        };

        Label MouseLabel = new Label()
        {
            Content = "",
            Foreground = Brushes.White,
            Padding = new Thickness(0)
        };

        #endregion

        /// <summary>
        /// In .NET custom formats each comma just before the decimal point divides by 1000. So
        /// 2,500,000 gives "2.5M", 3,200,000,000 gives "3.2B", and 1234.56789 in the normal format
        /// gives "1,234.5679", with separators taken from the current culture.
        /// </summary>
        string NormalFormat = "{0:#,0.####}";
        string MillionFormat = "{0:0,,.#M}";
        string BillionFormat = "{0:0,,,.#B}";

        public YAxis()
        {
            textsize = 16;

            SetWidth();

            ClipToBounds = true;
            // The label sits inside a border added as a child of the canvas, and stays hidden
            // until the mouse moves over the chart.
            MouseLabelBorder.Child = MouseLabel;
            Children.Add(MouseLabelBorder);
            // Aliased edges keep the one-pixel tick lines sharp instead of blurring them across
            // two pixels.
            SetValue(RenderOptions.EdgeModeProperty, EdgeMode.Aliased);
        }

        #region Events

        private void MouseMove(object sender, System.Windows.Input.MouseEventArgs e)
        {
            MouseLabelBorder.Visibility = System.Windows.Visibility.Visible;
            // Converts the pointer's height, measured relative to this axis, to a data value, even
            // though the event comes from the parent chart.
            double value = ParentChart.View.YFromScreen(e.GetPosition(this).Y);
            string LabelContent;
            if (Math.Abs(value) >= 1e9)
            {
                LabelContent = string.Format(BillionFormat, value);
            }
            else if (Math.Abs(value) >= 1e6)
            {
                LabelContent = string.Format(MillionFormat, value);
            }
            else
            {
                LabelContent = string.Format(NormalFormat, value);
            }

            MouseLabel.Content = LabelContent;
            // The top margin centres the label on the pointer: pointer Y minus half the label
            // height, minus the border's 5-pixel padding.
            MouseLabelBorder.Margin = new Thickness(5, (e.GetPosition(this).Y) - MouseLabel.ActualHeight / 2 - 5, 0, 0);
        }

        private void MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            MouseLabelBorder.Visibility = System.Windows.Visibility.Hidden;
        }

        #endregion

        protected override void OnRender(DrawingContext dc)
        {
            // Nothing is drawn while hidden or before the grid has computed its ticks.
            if (!Display || ParentChart.axisGrid.YTicks == null) return;

            Pen p = new Pen(ParentChart.axisGrid.TickBrush, 1);
            // Freezing lets WPF use the pen and brush without change tracking; the shared
            // TextBrush becomes read-only afterwards.
            p.Freeze();
            ParentChart.axisGrid.TextBrush.Freeze();

            // Border lines: the left edge at x = 1, the top at y = 1 and the bottom at the full
            // height.
            dc.DrawLine(p, new Point(1, 0), new Point(1, this.ActualHeight));
            dc.DrawLine(p, new Point(0, 1), new Point(this.ActualWidth, 1));
            dc.DrawLine(p, new Point(0, this.ActualHeight), new Point(this.ActualWidth, this.ActualHeight));

            for (int i = 0; i < ParentChart.axisGrid.YTicks.Length; i++)
            {
                double Y = ParentChart.View.YToScreen(ParentChart.axisGrid.YTicks[i]);
                dc.DrawLine(p, new Point(0, Y), new Point(this.ActualWidth, Y));

                string s;
                if (Math.Abs(ParentChart.axisGrid.YTicks[i]) >= 1e9)
                {
                    s = string.Format(BillionFormat, ParentChart.axisGrid.YTicks[i]);
                }
                else if (Math.Abs(ParentChart.axisGrid.YTicks[i]) >= 1e6)
                {
                    s = string.Format(MillionFormat, ParentChart.axisGrid.YTicks[i]);
                }
                else
                {
                    s = string.Format(NormalFormat, ParentChart.axisGrid.YTicks[i]);
                }
                var formattedText = new FormattedText(s, Thread.CurrentThread.CurrentCulture,
                    FlowDirection.LeftToRight, new Typeface("Serif"), textsize, ParentChart.axisGrid.TextBrush);

                // Each label starts 20 pixels from the left, with its bottom resting on its tick
                // line.
                dc.DrawText(formattedText, new Point(20, Y - formattedText.Height));
            }
        }

        #region GlyphRun

        ///An alternative to the FormattedText object that can be used on a thread
        ///that is not the GUI thread. It assumes one glyph per character and does
        ///not handle line breaks.
        private GlyphRun BuildGlyphRun(string text, Point loc)
        {
            GlyphRun gr = null;

            // First, create a Typeface
            Typeface tf = new Typeface("Segoe UI");

            // Second, create GlyphTypeface
            GlyphTypeface gtf;
            // Returns null when the typeface has no usable glyph typeface.
            if (tf.TryGetGlyphTypeface(out gtf))
            {
                // Assume one glyph per character

                gr = new GlyphRun();

                System.ComponentModel.ISupportInitialize isi = gr;
                // Properties are set between BeginInit and EndInit so the run is built once, with
                // all its arrays in place.
                isi.BeginInit();

                gr.GlyphTypeface = gtf;
                gr.FontRenderingEmSize = textsize;

                char[] tempChars = text.ToCharArray();
                gr.Characters = tempChars;
                ushort[] indices = new ushort[tempChars.Length];
                double[] widths = new double[tempChars.Length];

                double totalWidth = 0;

                for (int i = 0; i < tempChars.Length; i++)
                {
                    int characterCodePoint = tempChars[i];
                    ushort glyphIndex = gtf.CharacterToGlyphMap[characterCodePoint];

                    double width = gtf.AdvanceWidths[glyphIndex];

                    indices[i] = glyphIndex;
                    // Advance widths are in em units, so each is scaled by the font size; 0.5 em
                    // at size 16 is 8 units.
                    widths[i] = width * this.textsize;

                    totalWidth = totalWidth + width * this.textsize;
                }

                gr.GlyphIndices = indices;
                gr.AdvanceWidths = widths;
                // The origin moves left by the total width, so the text ends at loc.X,
                // right-aligned.
                gr.BaselineOrigin = new Point(loc.X - totalWidth, loc.Y);

                isi.EndInit();
            }
            return gr;
        }

        #endregion
    }
}
