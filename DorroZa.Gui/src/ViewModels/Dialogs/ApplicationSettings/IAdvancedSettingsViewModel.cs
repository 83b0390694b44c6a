/*
 * Advanced settings page where each string setting is picked from its matching list of option
 * names, with IsModified for change tracking.
 */
using System.Collections.Generic;

namespace DorroZa.Gui.ViewModels.Dialogs.ApplicationSettings
{
    public interface IAdvancedSettingsViewModel
    {
        bool IsModified { get; }
        IList<string> LayoutAlgorithmTypes { get; }
        string LayoutAlgorithmType { set; get; }
        IList<string> DeviceRenderingModes { get; }
        string DeviceRenderingMode { set; get; }
    }
}
