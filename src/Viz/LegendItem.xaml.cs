/*
 * Shows one chart element in the legend. Three labels bind their content to the element's Text,
 * ExtraText and MouseInfoText properties. Their text colour comes from its Stroke through a
 * converter that always yields an opaque brush, or red when there is no usable brush.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Globalization;

namespace ChartSellaVik.Viz
{
	/// <summary>
	/// Interaction logic for LegendItem.xaml
	/// </summary>
	public partial class LegendItem : UserControl
	{
		public LegendItem(ChartElement ce)
		{
			// Must run before SetElement, which uses the named labels it creates.
			this.InitializeComponent();
			SetElement(ce);
		}

		/// <summary>
		/// Can be called again to point the same item at another element; each call replaces the
		/// earlier bindings.
		/// </summary>
		public void SetElement(ChartElement ce)
		{
			this.ChartElement = ce;

			System.Windows.Data.Binding binding = new Binding("Text");
			binding.Source = ce;
			TextLabel.SetBinding(System.Windows.Controls.Label.ContentProperty, binding);

			binding = new Binding("ExtraText");
			binding.Source = ce;
			ExtraTextLabel.SetBinding(System.Windows.Controls.Label.ContentProperty, binding);

			binding = new Binding("MouseInfoText");
			binding.Source = ce;
			MouseInfoLabel.SetBinding(System.Windows.Controls.Label.ContentProperty, binding);

			binding = new Binding("Stroke");
			// One binding with this converter serves all three foregrounds.
			binding.Converter = new ColorConverter();
			binding.Source = ce;
			TextLabel.SetBinding(System.Windows.Controls.Label.ForegroundProperty, binding);
			ExtraTextLabel.SetBinding(System.Windows.Controls.Label.ForegroundProperty, binding);
			MouseInfoLabel.SetBinding(System.Windows.Controls.Label.ForegroundProperty, binding);
		}

		public ChartElement ChartElement;
		[System.Windows.Data.ValueConversion(typeof(System.Windows.Media.Brush), typeof(System.Windows.Media.Brush))]
		public class ColorConverter : System.Windows.Data.IValueConverter
		{
			/// <summary>
			/// Null or the shared Transparent brush becomes red, a solid brush becomes an opaque
			/// copy of its colour, and a linear gradient becomes an opaque solid brush in its first
			/// stop's colour. Any other brush is returned as it is.
			/// </summary>
			public object Convert(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
			{
				var brush = value as Brush;
				// The Transparent check compares references, so another fully transparent solid
				// brush falls through to the next branch and is made opaque.
				if (brush == Brushes.Transparent || brush == null)
					return Brushes.Red;
				else if (brush is SolidColorBrush)
				{
					Color cr = (brush as SolidColorBrush).Color;
					// Color is a struct, so raising alpha changes only this local copy, not the
					// element's brush.
					cr.A = 255;
					return new SolidColorBrush(cr);
				}
				else if (brush is LinearGradientBrush)
				{
					Color cr = (brush as LinearGradientBrush).GradientStops[0].Color;
					cr.A = 255;
					return new SolidColorBrush(cr);
				}
				return brush;
			}

			/// <summary>
			/// Returns null, so the binding only carries values from the element to the label.
			/// </summary>
			public object ConvertBack(object value, System.Type targetType, object parameter, System.Globalization.CultureInfo culture)
			{
				return null;
			}
		}
	}
}
