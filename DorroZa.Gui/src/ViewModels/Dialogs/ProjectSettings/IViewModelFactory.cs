/*
 * Builds the settings editor over an existing IProjectSettings instance.
 */
using DorroZa.Common;

namespace DorroZa.Gui.ViewModels.Dialogs.ProjectSettings
{
    public interface IViewModelFactory
    {
        IViewModel Create(IProjectSettings projectSettings);
    }
}
