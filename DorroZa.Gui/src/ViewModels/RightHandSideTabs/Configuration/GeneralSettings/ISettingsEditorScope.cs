/*
 * Holds the setting categories to edit together with the observable list of target devices.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.GeneralSettings
{
    public interface ISettingsEditorScope
    {
        IList<ICategoryViewModel> Categories { get; }

        ObservableCollection<IDeviceViewModel> Devices { get; }
    }
}
