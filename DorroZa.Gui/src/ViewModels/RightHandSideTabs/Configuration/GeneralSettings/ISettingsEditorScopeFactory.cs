/*
 * Builds an editor scope from a settings schema.
 */
using DorroZa.Common.GeneralSettings;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.GeneralSettings
{
    public interface ISettingsEditorScopeFactory
    {
        ISettingsEditorScope Create(ISchema schema);
    }
}
