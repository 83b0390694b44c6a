using System.Windows;

namespace DorroZa.Gui.Controls.Spinners
{
	/// <summary>
	/// Interaction logic for Tail.xaml
	/// </summary>
	public partial class Tail : SpinnerControl
	{
		/// <summary>
		/// All visuals and animation come from the markup.
		/// </summary>
		public Tail()
		{
			this.InitializeComponent();
		}
	}
}
