/*
 * Base class for the spinner user controls, giving each a SpinColor brush that defaults to white.
 * The property is registered as attached but is read and written through instance accessors.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace DorroZa.Gui.Controls.Spinners
{
	public class SpinnerControl : UserControl
	{
		public static readonly DependencyProperty SpinColorProperty =
			DependencyProperty.RegisterAttached("SpinColor", typeof(Brush), typeof(SpinnerControl),
			                                    new UIPropertyMetadata(Brushes.White));

		public Brush SpinColor
		{
			get { return (Brush)GetValue(SpinColorProperty); }
			set { SetValue(SpinColorProperty, value); }
		}
	}
}
