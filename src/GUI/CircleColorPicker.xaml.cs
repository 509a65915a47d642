/*
 * A WPF control for picking a brush by clicking or dragging over a picker image. It adds an
 * opacity slider and a choice between a solid fill and a vertical fade to transparent. The chosen
 * colour is held as blue, green and red bytes in pixels, plus the slider value as alpha.
 * UpdateColor, run through GUIColorUpdated, rebuilds Color from these and repaints the active
 * preview ellipse. ColorUpdated tells outside listeners of a change; SetBrush and SetState skip it
 * when sendFeedback is false. Show places the control near the mouse, and leaving it removes it
 * from its panel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace ChartSellaVik.GUI
{
    public partial class CircleColorPicker : UserControl
    {

        public enum States { Solid, Gradient }
        /// <summary>
        /// Rebuilt only in UpdateColor from pixels and the slider; before that it holds
        /// default(Color).
        /// </summary>
        private Color Color { get; set; }
        public States State { get; private set; }

        public void SetState(States state, bool sendFeedback)
        {
            // The inactive option is dimmed to 0.2 opacity and its ellipse turned gray.
            this.State = state;
            switch (state)
            {
                case States.Gradient:
                    SCGrid.Opacity = 0.2;
                    GCG.Opacity = 1;

                    SolidElipse.Fill = Brushes.Gray;
                    GradientElipse.Fill = GetBrush();

                    // Runs UpdateColor once the constructor has subscribed OnColorUpdate,
                    // repainting the active ellipse.
                    onChange();
                    

                    DoColorUpdated(sendFeedback);
                    break;

                case States.Solid:
                    SCGrid.Opacity = 1;
                    GCG.Opacity = 0.2;

                    GradientElipse.Fill = Brushes.Gray;
                    SolidElipse.Fill = GetBrush();

                    onChange();
                    DoColorUpdated(sendFeedback);
                    break;

                default:
                    break;
            }
        }
        public void SetState(States state)
        {
            SetState(state, true);
        }

        public delegate void GUIColorUpdatedEventHandler();
        /// <summary>
        /// Starting with an empty delegate lets the class invoke it with no subscribers; the custom
        /// add and remove route the public event into this field.
        /// </summary>
        GUIColorUpdatedEventHandler onChange = delegate() { };
        public event GUIColorUpdatedEventHandler GUIColorUpdated
        {
            add { onChange += value; }
            remove { onChange -= value; }
        }

        public delegate void ColorUpdatedEventHandler();
        ColorUpdatedEventHandler onColorUpdated = delegate() { };
        public event ColorUpdatedEventHandler ColorUpdated
        {
            add { onColorUpdated += value; }
            remove { onColorUpdated -= value; }
        }

        /// <summary>
        /// Constructor for the CircleColorPicker class
        /// </summary>
        public CircleColorPicker()
        {
            InitializeComponent();
            // OnColorUpdate is not yet subscribed here, so this call only sets opacities and
            // fills.
            SetState(States.Solid);
            // Starts as all zero bytes, which UpdateColor reads as black.
            pixels = new byte[4];

            Loaded += new RoutedEventHandler(UserControl_Loaded);

            GUIColorUpdated += new GUIColorUpdatedEventHandler(OnColorUpdate);

            VerticalAlignment = VerticalAlignment.Top;
            HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
        }

        /// <summary>
        /// Returns a brush based off the current output status of the CircleColorPicker
        /// </summary>
        public Brush GetBrush()
        {
            // A zero slider gives Transparent whatever the state.
            if (OpacitySlider.Value == 0) return Brushes.Transparent;
            if (State == States.Gradient)
            {
                // Relative points run from colour at the top to transparent at the bottom.
                return new LinearGradientBrush(Color, Colors.Transparent, new Point(0, 0), new Point(0, 1));
            }
            else
            {
                return new SolidColorBrush(Color);
            }
        }

        private void SetColor(Color c, double alpha)
        {
            // Byte order matches UpdateColor: [2] red, [1] green, [0] blue; alpha goes to the
            // slider, truncated to int.
            pixels = new byte[4];
            pixels[2] = c.R;
            pixels[1] = c.G;
            pixels[0] = c.B;
            OpacitySlider.Value = (int) alpha;
        }

        private void SetColor(Color c)
        {
            SetColor(c, c.A);
        }

        public void SetBrush(Brush b, bool sendFeedback)
        {
            if (b is SolidColorBrush)
            {
                var cs = (b as SolidColorBrush);
                // Alpha is the lower of the colour alpha and Opacity times 256; A=255 with Opacity
                // 0.5 gives 128, while Opacity 1 gives 256 so 255 wins.
                var Alpha = (double)cs.Color.A;
                var Brushtrans = cs.Opacity * 256;
                var effectiveAlpha = Math.Min(Alpha, Brushtrans);
                SetColor(cs.Color, effectiveAlpha);
               
                SetState(States.Solid, false);
            }
            else if (b is LinearGradientBrush)
            {
                var cs = (b as LinearGradientBrush);
               
                // Only the first gradient stop's colour is kept.
                var Alpha = (double) cs.GradientStops[0].Color.A;
                var Brushtrans = cs.Opacity *256;
                var effectiveAlpha = Math.Min(Alpha, Brushtrans);
                SetColor(cs.GradientStops[0].Color, effectiveAlpha);
                SetState(States.Gradient, false);
            }
            else
            {
                // Any other brush type resets to Transparent, so the slider goes to 0.
                SetColor(Colors.Transparent);
                SetState(States.Solid, false);
            }

            // SetState already refreshed without feedback; this refresh is followed by the
            // caller's chosen feedback.
            onChange();
            DoColorUpdated(sendFeedback);
        }

        public void SetBrush(Brush b)
        {
            SetBrush(b, true);
        }

        private void Pallet_MouseMove(object sender, MouseEventArgs e)
        {
            if (PickerMouseDown)
            {
                FromMouse();
            }
        }

        private void FromMouse()
        {
           
            // Picking while fully transparent restores full opacity so the picked colour shows.
            if (OpacitySlider.Value == 0) OpacitySlider.Value = 255;
            byte[] picked = new byte[4];
            try
            {
                (Picker.Source as BitmapSource).CopyPixels(new Int32Rect((int)(Mouse.GetPosition(Picker)).X, (int)(Mouse.GetPosition(Picker)).Y, 1, 1), picked, 4, 0);
                pixels = picked;
                onChange();
                onColorUpdated();
            }
            catch (Exception)
            {
            }
        }


        private void DoColorUpdated(bool sendFeedback)
        {
            if (sendFeedback)
            {
                onColorUpdated();
            }
        }

        public void OnColorUpdate()
        {
            UpdateColor();
        }

        private void UpdateColor()
        {
            // The slider value is truncated to a byte for alpha.
            Color = Color.FromArgb((byte) OpacitySlider.Value, pixels[2], pixels[1], pixels[0]);
            if (State == States.Solid)
            {
                SolidElipse.Fill = GetBrush();
            }
            else if (State == States.Gradient)
            {
                GradientElipse.Fill = GetBrush();
            }
        }

        private byte[] pixels;

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void OpacitySlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Divides by 256, so 255 shows as 100% after rounding.
            percentmark.Content = String.Format("{0:0%}", OpacitySlider.Value / 256);

            onChange();

            // Notifies listeners only when the mouse is over the slider, so value changes made by
            // SetColor stay silent.
            if (OpacitySlider.IsMouseOver) onColorUpdated();
        }

        private void GradientCheckBox_Click(object sender, RoutedEventArgs e)
        {
            onChange();
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            SetState(States.Solid);
        }

        private void GCG_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            SetState(States.Gradient);
        }

        public void Show(Panel fe)
        {

            fe.Children.Add(this);
            // Placement needs Parent, so it runs after the control is added.
            AdjustToMouse();
        }

        public void AdjustToMouse()
        {
            double x = Width;
            double y = Height;
            Point p = Mouse.GetPosition(Parent as FrameworkElement);
            // With Width 200 and the mouse at (400,300) the margin becomes (250,250).
            Margin = new Thickness(p.X - (x / 2) - 50, p.Y - 50, 0, 0);
            double diff = (Parent as FrameworkElement).ActualHeight - (p.Y + Height);
            // When the bottom would pass the parent's height, the control moves up above the
            // overflow and loses the 50 left offset; left and right edges are then clamped to the
            // parent.
            if (diff < 0)
            {
                Margin = new Thickness(p.X - x / 2,p.Y + diff - 10, 0 , 0);

            }
            if (Margin.Left < 0)
            {
                Margin = new Thickness(0, Margin.Top, 0, 0);
            }
            diff = (Parent as FrameworkElement).ActualWidth - (Margin.Left + Width);
            if (diff < 0)
            {
                Margin = new Thickness(Margin.Left + diff, Margin.Top, 0, 0);
            }

        }


        /// <summary>
        /// Leaving the control closes it by removing it from its parent panel.
        /// </summary>
        private void UserControl_MouseLeave(object sender, MouseEventArgs e)
        {
            ((Panel)Parent).Children.Remove(this);
        }

        /// <summary>
        /// True while the button is held over the picker, so MouseMove keeps picking during a drag;
        /// release or leaving clears it.
        /// </summary>
        bool PickerMouseDown = false;

        private void ellipse1_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            PickerMouseDown = true;
            FromMouse();
        }

        private void ellipse1_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            PickerMouseDown = false;
        }

        private void ellipse1_MouseLeave(object sender, MouseEventArgs e)
        {
            PickerMouseDown = false;
        }


    }
}
