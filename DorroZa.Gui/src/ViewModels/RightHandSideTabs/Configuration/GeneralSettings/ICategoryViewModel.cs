/*
 * Groups the setting groups shown under one Category, with a header text.
 */
using System.Collections.Generic;
using DorroZa.Common.GeneralSettings;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.GeneralSettings
{
    public interface ICategoryViewModel
    {
        string Header { get; }

        IList<IGroupedSettingsViewModel> GroupedSettings { get; }

        Category Category { get; }
    }
}
