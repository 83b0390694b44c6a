/*
 * Extends a setting view model with the list of enumerated values it can take.
 */
using System.Collections.Generic;
using DorroZa.Common.GeneralSettings;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.GeneralSettings
{
    public interface IEnumSettingViewModel : ISettingViewModel
    {
        IEnumerable<EnumeratedValue> Values { get; }
    }
}
