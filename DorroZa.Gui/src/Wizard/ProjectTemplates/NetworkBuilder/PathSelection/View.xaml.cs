using DorroZa.Gui.Controls;

namespace DorroZa.Gui.Wizard.ProjectTemplates.NetworkBuilder.PathSelection {
  /// <summary>
  /// Interaction logic for View.xaml
  /// </summary>
  public partial class View : ValidatingUserControl {
    public View() {
      // Loads the XAML layout; named elements stay null until this runs.
      InitializeComponent();
    }
  }
}
