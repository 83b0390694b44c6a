/*
 * Code-behind for the final instruction page's view; it only loads its XAML content.
 */
using System.Windows.Controls;

namespace DorroZa.Gui.Wizard.ProjectTemplates.NetworkBuilder.FinalOperatorInstruction
{
	public partial class View : UserControl
	{
		public View()
		{
			InitializeComponent();
		}
	}
}
