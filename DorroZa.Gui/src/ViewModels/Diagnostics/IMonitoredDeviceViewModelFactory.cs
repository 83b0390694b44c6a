/*
 * Builds a monitored device view model from the diagnostics view model, a known node and the
 * preset legend colours.
 */
using System.Collections.Generic;
using System.Windows.Media;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.Diagnostics
{
    public interface IMonitoredDeviceViewModelFactory
    {
        IMonitoredDeviceViewModel Create(IViewModel diagViewModel,
            IKnownDeviceNode model,
            IReadOnlyList<Color> presetLegendColors);
    }
}
