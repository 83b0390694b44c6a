/*
 * Code-behind for the initial instruction page's view; it only loads its XAML content.
 */
using System.Windows.Controls;

namespace DorroZa.Gui.Wizard.ProjectTemplates.NetworkBuilder.InitialOperatorInstruction
{
	public partial class View : UserControl
	{
		public View()
		{
			InitializeComponent();
		}
	}
}
