/*
 * User control with a TailLength dependency property, registered in the static constructor with a
 * NaN default and a validation callback.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using UserControl = System.Windows.Controls.UserControl;

namespace ElmeTia.View
{
	/// <summary>
	/// Interaction logic for Arrow.xaml
	/// </summary>
	public partial class Arrow : UserControl
	{
		public static readonly DependencyProperty TailLengthProperty;

		[TypeConverter(typeof(LengthConverter))]
		public double TailLength
		{
			get => (double)GetValue(TailLengthProperty);
			set => SetValue(TailLengthProperty, value);
		}

		public Arrow()
		{
			InitializeComponent();
		}

		static Arrow()
		{
			TailLengthProperty =
				DependencyProperty.Register(
					"TailLength",
					typeof(double),
					typeof(Arrow),
					new FrameworkPropertyMetadata(double.NaN),
					IsWidthHeightValid
				);
		}

		/// <summary>
		/// Accepts NaN (the unset default) and finite values of zero or more; -1 or positive
		/// infinity fail validation, so WPF's SetValue throws.
		/// </summary>
		private static bool IsWidthHeightValid(object value)
		{
			double v = (double)value;
			return double.IsNaN(v) || (v >= 0.0 && !double.IsPositiveInfinity(v));
		}
	}
}
