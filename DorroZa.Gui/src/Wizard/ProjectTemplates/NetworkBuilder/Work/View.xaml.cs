using System.Windows.Controls;

namespace DorroZa.Gui.Wizard.ProjectTemplates.NetworkBuilder.Work
{
  /// <summary>
  /// Interaction logic for View.xaml
  /// </summary>
  public partial class View : UserControl
  {
    /// <summary>
    /// The page content is driven entirely by its view model.
    /// </summary>
    public View()
    {
      InitializeComponent();
    }
  }
}
