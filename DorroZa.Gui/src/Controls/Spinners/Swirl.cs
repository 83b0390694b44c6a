using System.Windows;

namespace DorroZa.Gui.Controls.Spinners
{
	/// <summary>
	/// Interaction logic for Swirl.xaml
	/// </summary>
	public partial class Swirl : SpinnerControl
	{
		/// <summary>
		/// All visuals and animation come from the markup.
		/// </summary>
		public Swirl()
		{
			this.InitializeComponent();
		}
	}
}
