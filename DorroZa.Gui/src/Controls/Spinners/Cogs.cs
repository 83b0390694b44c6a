using System.Windows;

namespace DorroZa.Gui.Controls.Spinners
{
	/// <summary>
	/// Interaction logic for Cogs.xaml
	/// </summary>
	public partial class Cogs : SpinnerControl
	{
		/// <summary>
		/// All visuals and animation come from the markup.
		/// </summary>
		public Cogs()
		{
            this.InitializeComponent();
		}
	}
}
