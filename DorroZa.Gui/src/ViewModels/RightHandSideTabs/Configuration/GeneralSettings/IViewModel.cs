/*
 * Describes the general settings tab: an editor scope, add, remove-all and apply commands, and a
 * busy flag.
 */
using System.Windows.Input;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.GeneralSettings
{
    public interface IViewModel
    {
        ISettingsEditorScope EditorScope { get; }

        ICommand Add { get; }
        ICommand RemoveAll { get; }
        ICommand Apply { get; }

        bool IsBusy { get; }
    }
}
