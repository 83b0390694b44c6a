/*
 * Builds a category view model from a Category, its header text and the setting groups to show
 * beneath it.
 */
using System.Collections.Generic;
using DorroZa.Common.GeneralSettings;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.GeneralSettings
{
    public interface ICategoryViewModelFactory
    {
        ICategoryViewModel Create(Category category,
            string header,
            IEnumerable<IGroupedSettingsViewModel> groupedSettings);
    }
}
