/*
 * A floating edit panel whose rows are added one at a time to a three-column grid: a label on the
 * left, a control in the middle and a value or button on the right. Each Add method appends a row
 * and returns its control so the caller can wire it to a chart object. AddLine and
 * AddBasicChartFigure build whole sets of rows that edit a line or figure in place. Show puts the
 * panel in a parent panel near the mouse; dragging the title moves it, and leaving it hides it
 * unless pinned.
 */
using ChartSellaVik.Viz;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows;
using ChartSellaVik.Helper;

namespace ChartSellaVik.GUI
{
  public class ControlMenu : Menu
  {
    /// <summary>
    /// Last mouse position relative to the parent during a drag; each Drag adds the change since
    /// then to the margin.
    /// </summary>
    private System.Windows.Point mousePoint;
    /// <summary>
    /// Set by a press on the title and cleared once Drag sees the left button released.
    /// </summary>
    private bool drag;
    /// <summary>
    /// While set, the next mouse leave clears it instead of hiding the panel.
    /// </summary>
    private bool hold;
    public Grid ContentGrid { get; set; }

    public ControlMenu()
    {
      // Load Resources      
      ScrollViewer sv = new ScrollViewer();

      // Supplies the scroll viewer styling from the application's theme dictionary.
      Resources.MergedDictionaries.Add(
      new ResourceDictionary()
      {
        Source = new Uri(
          "GUI/Themes/MenuScroller.xaml",
          UriKind.Relative)
      });
      
      // Set Up ContentGrid
      
      ContentGrid = new Grid();
      // The outer columns size to their content and the middle one takes the remaining width.
      ContentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0, GridUnitType.Auto) });
      ContentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
      ContentGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(0, GridUnitType.Auto) });

      sv.Content = ContentGrid;
      MainBorder.Child = sv;
      // Shifts the content 10 right and 5 down from the border's existing margin.
      MainBorder.Margin = new Thickness(MainBorder.Margin.Left+10, MainBorder.Margin.Top+5, MainBorder.Margin.Right, MainBorder.Margin.Bottom);

      // Dragging can start only on the title, while movement and leaving are tracked on the whole
      // outer border.
      SurroundingBorder.MouseMove += OnMouseMove;
      TitleBorder.MouseLeftButtonDown  += OnMouseDown;
      SurroundingBorder.MouseLeave += MouseLeave;

      HorizontalAlignment = HorizontalAlignment.Left;
      VerticalAlignment   = VerticalAlignment.Top;
      MinHeight = 0;
    }

    /// <summary>
    /// Lets OnRender reposition once, after the first layout gives the panel a real size.
    /// </summary>
    private bool firstRender = true;

    public int AddRow()
    {
      ContentGrid.RowDefinitions.Add(new RowDefinition()
      {
        Height = new GridLength(10, GridUnitType.Auto)
      });
      return ContentGrid.RowDefinitions.Count - 1;
    }

    /// <summary>
    /// Collapses the element's whole row to zero pixels without removing it; ShowRow restores auto
    /// height.
    /// </summary>
    public void HideRow(UIElement uie)
    {
      var row = Grid.GetRow(uie);
      ContentGrid.RowDefinitions[row].Height = new GridLength(0, GridUnitType.Pixel);
    }

    public int CountRows()
    {
      return ContentGrid.RowDefinitions.Count;
    }

    public void ShowRow(UIElement uie)
    {
      var row = Grid.GetRow(uie);
      ContentGrid.RowDefinitions[row].Height = new GridLength(0, GridUnitType.Auto);
    }

    private void Add(UIElement element, int column, int row)
    {
      ContentGrid.Children.Add(element);
      Grid.SetColumn(element, column);
      Grid.SetRow(element, row);
    }

    /// <summary>
    /// Sums rendered row heights, which are zero before the first layout pass.
    /// </summary>
    public double TotalItemHeight()
    {
      double height = 0;

      foreach (RowDefinition rd in ContentGrid.RowDefinitions)
      {
        height += rd.ActualHeight;
      }

      return height;
    }

    /// <summary>
    /// Full panel height: rows, both borders, the title and 10 extra; AdjustToMouse uses it to keep
    /// the panel on screen.
    /// </summary>
    public double MaxTotalHeight()
    {
      return TotalItemHeight() + SurroundingBorder.BorderThickness.Top + SurroundingBorder.BorderThickness.Bottom +
        TitleBorder.Height + MainBorder.BorderThickness.Top + MainBorder.BorderThickness.Bottom + 10;
    }

    /// <summary>
    /// Read-only, borderless text spanning all three columns.
    /// </summary>
    public TextBox AddText()
    {
      int row = AddRow();

      TextBox textBox = new TextBox();
      textBox.Background = Brushes.Transparent;
      textBox.BorderBrush = Brushes.Transparent;
      textBox.BorderThickness = new Thickness(0);
      textBox.IsReadOnly = true;
      textBox.Foreground = new SolidColorBrush(Color.FromRgb(50, 50, 50));
      Add(textBox, 0, row);
      Grid.SetColumnSpan(textBox, 3);

      return textBox;
    }

    public Slider AddSlider(string label, double min, double max, double frequency)
    {
      int row = AddRow();

      Label Llabel = new Label();
      Llabel.Content = label;
      Llabel.Style = (Style)FindResource("Left");

      Slider Sslider = new Slider();
      Sslider.Minimum = min;
      Sslider.Maximum = max; 
      Sslider.MinWidth = 150;
      Sslider.TickFrequency = frequency;
      Sslider.IsSnapToTickEnabled = true;
      Sslider.HorizontalContentAlignment = HorizontalAlignment.Center;
      Sslider.VerticalAlignment = VerticalAlignment.Center;
      Sslider.VerticalContentAlignment= VerticalAlignment.Stretch;
      
      // The slider clamps this to Maximum, so it starts at max and the box shows max.
      Sslider.Value = double.MaxValue;

      TextBox tb = new TextBox();
      tb.HorizontalContentAlignment = HorizontalAlignment.Left;
      tb.Text = string.Format("{0:,0.##}", Sslider.Value);

      // Limits and an integer flag for the input filter; the flag is 1 when the step is a whole
      // number, e.g. 1 but not 0.5.
      tb.Tag = new double[] { min, max, (frequency == Math.Round(frequency) ? 1 : 0)};

      tb.PreviewTextInput += textBox1_PreviewTextInput;

      // Slider and box update each other; setting an equal value raises no ValueChanged, so the
      // loop stops.
      Sslider.ValueChanged += (sender, e) =>
        {
          tb.Text = string.Format("{0:,0.##}", Sslider.Value);
        };

      tb.TextChanged += (object a, TextChangedEventArgs b) =>
        {
          double t = min;
          // A failed parse writes 0, which the slider clamps into its range.
          double.TryParse(tb.Text, out t);
          Sslider.Value = t;
        };

      #region Add
      Add(Llabel, 0, row);
      Add(Sslider, 1, row);
      Add(tb, 2, row);
      #endregion

      Sslider.MouseWheel += (sender, e) =>
        {
          // One step per wheel event in the wheel's direction; marking it handled keeps the scroll
          // viewer from scrolling.
          Sslider.Value += (Math.Sign(e.Delta) * frequency);
          e.Handled = true;
        };

      // Arrow keys step by the same frequency as the wheel.
      Sslider.KeyDown += (object a, System.Windows.Input.KeyEventArgs b) =>
      {
        if (Keyboard.IsKeyDown(System.Windows.Input.Key.Right))
          Sslider.Value += frequency;
        else if (Keyboard.IsKeyDown(System.Windows.Input.Key.Left))
          Sslider.Value -= frequency;
      };

      return Sslider;
    }


    /// <summary>
    /// Filters typing in slider text boxes and writes the text itself, so the Tag must be the array
    /// set in AddSlider.
    /// </summary>
    private void textBox1_PreviewTextInput(object sender, System.Windows.Input.TextCompositionEventArgs e)
    {
      double min = 1, max = 10, round = 0;

      TextBox textbox = sender as TextBox;
      double[] tag = textbox.Tag as double[];
      min = tag[0];
      max = tag[1];
      round =tag[2];

      // Builds the text as it would read with the typed input replacing the selection.
      string text = textbox.Text.Remove(textbox.SelectionStart, textbox.SelectionLength);
      string newText = e.Text;

      string textEnter = text.Insert(textbox.SelectionStart, newText);

      double conversion = 0;

      //check whether its a number
      if (!double.TryParse(textEnter, out conversion))
      {
        // Non-numeric results are dropped, so the keystroke has no effect.
        e.Handled = true;
        return;
      }

      Debug.WriteLine(round);
      // Whole-number sliders round the entry, e.g. 4.6 becomes 5.
      if (round == 1)
      {
        conversion = Math.Round(conversion);
      }

      // Out-of-range entries are replaced by the bound and selected for overwrite. Example: with
      // max 10, typing 0 after 5 gives 50, so the box shows 10.
      if (conversion < min)
      {
        textbox.Text = min.ToString();
        textbox.SelectAll();
        e.Handled = true;
        return;
      }
      else if (conversion > max)
      {
        textbox.Text = max.ToString();
        textbox.SelectAll();
        e.Handled = true;
        return;
      }
      // Every handled case sets the text here or above, then moves the caret to the end.
      textbox.Text = round == 1 ? conversion.ToString() : textEnter;
      textbox.CaretIndex = textbox.Text.Length;
      e.Handled = true;
    }


    /// <summary>
    /// A label alone in the middle column.
    /// </summary>
    public Label AddMiddle(string label)
    {
      int row = AddRow();

      Label Llabel = new Label();
      Llabel.Content = label;

      Add(Llabel, 1, row);

      return Llabel;
    }

    /// <summary>
    /// Label on the left, checkbox on the right; the checkbox is returned so the caller can handle
    /// changes.
    /// </summary>
    public CheckBox AddCheckBox(string label, bool _IsChecked)
    {
      int row = AddRow();

      Label Llabel = new Label();
      Llabel.Content = label;
      Llabel.Style = (Style)FindResource("Left");

      CheckBox Ccheckbox = new CheckBox();
      Ccheckbox.Content = "";
      Ccheckbox.IsChecked = _IsChecked;

      Ccheckbox.HorizontalAlignment = HorizontalAlignment.Right;
      Ccheckbox.VerticalAlignment = VerticalAlignment.Center;

      Add(Llabel, 0, row);
      Add(Ccheckbox, 2, row);

      return Ccheckbox;
    }

    /// <summary>
    /// Returns the empty right-hand label for the caller to fill with a value.
    /// </summary>
    public Label AddLabel(string label)
    {
      int row = AddRow();

      Label Llabel = new Label();
      Llabel.Content = label;
      Llabel.Style = (Style)FindResource("Left");

      Label mainlabel = new Label();
      mainlabel.Content = "";
      mainlabel.Style = (Style)FindResource("Right");
      mainlabel.VerticalAlignment = VerticalAlignment.Center;

      Add(Llabel, 0, row);
      Add(mainlabel, 2, row);

      return mainlabel;
    }


    /// <summary>
    /// Returns a color picker opened by a color swatch button on the right.
    /// </summary>
    /// <param name="label"></param>
    /// <returns></returns>
    public CircleColorPicker AddColorPicker(string label)
    {
      int row = AddRow();

      Label Llabel = new Label();
      Llabel.Content = label;
      Llabel.Style = (Style)FindResource("Left");
      CircleColorPicker ccp = new CircleColorPicker();
      

      Border b = new Border();
      b.Width = 20;
      b.Height = 20;
      b.BorderBrush = Brushes.Black;
      b.BorderThickness = new Thickness(1);
      b.Background = (System.Windows.Media.Brush)FindResource("TransparentBackground");
      b.HorizontalAlignment = HorizontalAlignment.Right;

      Button button = new Button() { Style = (Style)FindResource("BlankButton2") };
      b.Child = button;
      // The picker opens in the panel holding this menu, not inside the grid.
      button.Click += (a,c) =>  ccp.Show(Parent as System.Windows.Controls.Panel);

      ccp.GUIColorUpdated += () =>
      {
        button.Background = ccp.GetBrush();
      };

      Add(Llabel, 0, row);
      Add(b, 2, row);
      // Row and column are set, but the picker isn't added to ContentGrid here.
      Grid.SetColumn(ccp, 1);
      Grid.SetRow(ccp, row);

      return ccp;
    }

    /// <summary>
    /// Adds thickness, color and fill controls for a line.
    /// </summary>
    /// <param name="line">The Line in which you would like to edit.</param>
    public void AddLine(Line line)
    {
      AddLine(line, true, true, true);
    }

    public void AddLine(Line line, bool thickness, bool stroke, bool fill)
    {
      if (thickness)
      {
        Slider SThickness = AddSlider("Thickness", 1, 10, 1);
        // Values below 1 are shown as 1.
        SThickness.Value = Math.Max(line.Thickness, 1);
        SThickness.ValueChanged += (sender, e) =>
        {
          line.Thickness = (int)SThickness.Value;
          line.InvalidateVisual();
        };
      }

       // Separators go only between sections that are present.
       if(thickness && stroke)
        {
          AddSeparator();
        }

      if (stroke)
      {
        CircleColorPicker stroke_picker = AddColorPicker("Color");

        bool runonce1 = true;
        // Waits for the line to load before reading its brush. The flag keeps later loads from
        // adding handlers again or resetting the picker.
        line.Loaded += delegate(object a, RoutedEventArgs b) {
          if (runonce1)
          {
            stroke_picker.SetBrush(line.Stroke);
            stroke_picker.GUIColorUpdated += () =>
            {
              line.Stroke = stroke_picker.GetBrush();
              line.InvalidateVisual();
            };
            runonce1 = false;
          }
        };

      }
      if ((thickness || stroke) && fill )
      {
        AddSeparator();
      }
      if (fill)
      {
        CircleColorPicker fill_picker = AddColorPicker("Fill");

        bool runonce2 = true;
        line.Loaded += delegate(object a, RoutedEventArgs b) {
          if (runonce2)
          {
            fill_picker.SetBrush(line.Fill);
            fill_picker.GUIColorUpdated += () =>
            {
              line.Fill = fill_picker.GetBrush();
              line.InvalidateVisual();
            };
            runonce2 = false;
          }
        };

      }

    }

    /// <summary>
    /// Rows are remove, thickness, color and, if the figure fills, fill. Each control edits the
    /// figure and redraws it at once.
    /// </summary>
    public void AddBasicChartFigure(ChartFigure figure, Func<ChartElement, int> delete)
    {
        // The remove button also hides the menu through AddDelete's own handler.
        AddDelete().Click += (a, b) =>
         {
           delete(figure);
         };
        AddSeparator();

      Slider SThickness = AddSlider("Thickness", 1, 10, 1);
      SThickness.Value = (int)figure.Thickness;
      SThickness.ValueChanged += (sender, e) =>
        {
          figure.Thickness = (int)SThickness.Value;
          figure.InvalidateVisual();
        };

      AddSeparator();
      CircleColorPicker stroke_picker = AddColorPicker("Color");
      // Unlike AddLine, the picker takes the figure's current brush right away.
      stroke_picker.SetBrush(figure.Stroke);
      stroke_picker.GUIColorUpdated += () =>
        {
          figure.Stroke = stroke_picker.GetBrush();
          figure.InvalidateVisual();
        };

      if (figure.DoFill)
      {
        AddSeparator();
        CircleColorPicker fill_picker = AddColorPicker("Fill");
        fill_picker.SetBrush(figure.Fill);
        fill_picker.GUIColorUpdated += () =>
        {
          figure.Fill = fill_picker.GetBrush();
          figure.InvalidateVisual();
        };
      }

      
    }


    /// <summary>
    /// Clicking the icon hides the menu; callers add their own removal action to the returned
    /// button.
    /// </summary>
    public Button AddDelete()
    {
      int row = AddRow();

      System.Windows.Media.Imaging.BitmapImage logo = new System.Windows.Media.Imaging.BitmapImage();
      logo.BeginInit();
      // Loads the icon as a resource of this application's assembly.
      logo.UriSource = new Uri("pack://application:,,,/"+Program.AssemblyName+";component/Images/delete.png");
      logo.EndInit();

      Image image = new Image() { Stretch = Stretch.Uniform, Source = logo };

      Button button = new Button() { Content = image, Style = (Style)FindResource("Right"), Height = 20, Width = 20 };
      button.Click += (a, b) =>
        {
          Hide();
        };

      Label _label = new Label() { Content = "Remove", Style = (Style)FindResource("Left") };

      Add(_label, 0, row);
      Add(button, 2, row);

      return button;
    }

    /// <summary>
    /// Returns a button while putting a label on the left
    /// </summary>
    /// <param name="label">the label you would like to put on the left</param>
    /// <returns></returns>
    public Button AddButton(string label)
    {
      int row = AddRow();

      Button button= new Button() { Style = (Style)FindResource("Right") };
      Label _label = new Label() { Content = label, Style = (Style)FindResource("Left") };

      Add(_label, 0, row);
      Add(button, 2, row);

      return button;
    }

    /// <summary>
    /// Half-opaque separator in a new row across all three columns.
    /// </summary>
    public Separator AddSeparator()
    {
      int row = AddRow();

      Separator s = new Separator() { Opacity = 0.5 };
      s.Margin = new Thickness(10, 10, 10, 10);
      ContentGrid.Children.Add(s);
      Grid.SetColumn(s, 0);
      Grid.SetRow(s, row);
      Grid.SetColumnSpan(s, 3);

      return s;
    }

    /// <summary>
    /// Places a fully opaque separator in a row the caller already owns.
    /// </summary>
    private void AddJustSeparator(int row)
    {
      Separator s = new Separator();
      s.Margin = new Thickness(10, 10, 10, 10);
      ContentGrid.Children.Add(s);
      Grid.SetColumn(s, 0);
      Grid.SetRow(s, row);
      Grid.SetColumnSpan(s, 3);
    }

    /// <summary>
    /// Layout hasn't run yet, so ActualWidth may still be zero; OnRender repositions once it is
    /// known.
    /// </summary>
    public override void Show(Panel fe)
    {
      fe.Children.Add(this);

      AdjustToMouse();
    }

    public void AdjustToMouse()
    {
      System.Windows.Point mp = Mouse.GetPosition(((FrameworkElement)this.Parent));
      // Centers the panel on the mouse, shifted 30 left and 50 up. Example: mouse (400, 300) and
      // width 200 give left 270 and top 250.
      this.Margin = new Thickness(mp.X - this.ActualWidth / 2-30, mp.Y-50, 0, 0);

      var maxHeight = MaxTotalHeight();

      var goneDown = (((FrameworkElement)this.Parent).ActualHeight - (mp.Y + maxHeight));


      // If the panel would pass the parent's bottom, it is raised by the overflow plus 10.
      // Example: parent 600 high, mouse y 500 and height 200 give overflow -100 and top 390.
      if (goneDown < 0)
      {
        this.Margin = new Thickness(mp.X - this.ActualWidth / 2, mp.Y+goneDown-10, 0, 0);

      }

      // Keeps the left edge inside the parent, offset by the border width.
      if (this.Margin.Left < 0)
      {
        this.Margin = new Thickness(
          this.SurroundingBorder.BorderThickness.Left,
          this.Margin.Top,
          0, 0);
      }
    }

    /// <summary>
    /// Only the first render repositions, once the panel has a real width.
    /// </summary>
    protected override void OnRender(DrawingContext drawingContext)
    {
      if (firstRender)
      {        
        base.OnRender(drawingContext);

        AdjustToMouse();        

        firstRender = false;
      }
      base.OnRender(drawingContext);
    }



    private void OnMouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
    {
      // Records where the drag started so the first move has a reference point.
      drag = true;
      mousePoint = Mouse.GetPosition(((FrameworkElement)this.Parent));
    }

    private void MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
    {
      HideOrDrag();
    }

    private void OnMouseMove(object sender, System.Windows.Input.MouseEventArgs e)
    {
      Drag();
    }

    private void HideOrDrag()
    {
      // A fast drag can leave the border before the panel catches up, so the drag goes on instead
      // of hiding.
      if (drag)
      {
        Drag();
      }
      else
      {
        if (Pin.IsChecked.Value == false)
        {
          if (hold == true)
          {
            hold = false;
          }
          else
          {
            Hide();
          }
        }
      }

    }

    public void Hide()
    {
      // Any exception from the cast or removal is swallowed, so Hide then does nothing.
      try
      {
        if (Parent != null)
          ((System.Windows.Controls.Panel)Parent).Children.Remove(this);
      }
      catch { };
    }

    private void Drag()
    {
      if (drag && Mouse.LeftButton == MouseButtonState.Pressed)
      {
        System.Windows.Point mp = Mouse.GetPosition(((FrameworkElement)this.Parent));
        double x = mp.X - mousePoint.X; double y = mp.Y - mousePoint.Y;

        // Moves by the mouse travel since the last event, then makes the current point the new
        // reference.
        this.Margin = new Thickness(this.Margin.Left + x, this.Margin.Top + y, 0, 0);

        mousePoint = mp;

        return;
      }
      else
      {
        // Releasing the button ends the drag, so later moves don't move the panel.
        drag = false;
      }
    }
  }
}
