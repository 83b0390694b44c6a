using System.Windows;
using System.Windows.Media.Animation;

namespace DorroZa.Gui.Controls.Spinners
{
	/// <summary>
	/// Interaction logic for Apple.xaml
	/// </summary>
	public partial class Apple : SpinnerControl
	{
		public Apple()
		{
			this.InitializeComponent();

			// The storyboard is looked up once and reused by the visibility handler.
			var storyboard = (Storyboard)Resources["Spinner"];

			// if we are visible, start the spinner, otherwise stop it
			this.IsVisibleChanged += (sender, args) =>
			{
				// Runs only while shown, so hidden spinners do not keep animating.
				if ((bool)args.NewValue)
				{
					storyboard.Begin();
				}
				else
				{
					storyboard.Stop();
				}
			};
		}
	}
}
