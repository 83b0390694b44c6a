using System.Windows;

namespace DorroZa.Gui.Controls.Spinners
{
	/// <summary>
	/// Interaction logic for DotCircle.xaml
	/// </summary>
	public partial class DotCircle : SpinnerControl
	{
		/// <summary>
		/// All visuals and animation come from the markup.
		/// </summary>
		public DotCircle()
		{
			this.InitializeComponent();
		}
	}
}
