using System.Windows;

namespace DorroZa.Gui.Controls.Spinners
{
	/// <summary>
	/// Interaction logic for Piston.xaml
	/// </summary>
	public partial class Piston : SpinnerControl
	{
		/// <summary>
		/// All visuals and animation come from the markup.
		/// </summary>
		public Piston()
		{
			this.InitializeComponent();
		}
	}
}
