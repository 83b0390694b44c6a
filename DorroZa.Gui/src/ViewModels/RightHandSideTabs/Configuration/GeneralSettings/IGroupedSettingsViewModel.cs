/*
 * Names and describes a group of settings and holds the setting view models in that group.
 */
using System.Collections.Generic;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.GeneralSettings
{
    public interface IGroupedSettingsViewModel
    {
        string Name { get; }
        string Description { get; }

        IEnumerable<ISettingViewModel> Settings { get; }
    }
}
