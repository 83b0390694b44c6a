/*
 * Builds descriptor view models from a diagnostics view model, a known node, an abstract
 * descriptor and the preset legend colours. The two overloads differ only in the parent they take:
 * a monitored device in one, and a descriptor group, which allows nesting, in the other.
 */
using System.Collections.Generic;
using System.Windows.Media;
using DorroZa.Diagnostics.Descriptors;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.Diagnostics
{
    public interface IMeasurementDescriptorViewModelFactory
    {
        IAbstractMeasurementDescriptorViewModel Create(IViewModel diagViewModel,
            IMonitoredDeviceViewModel parent,
            IKnownDeviceNode model,
            IAbstractMeasurementDescriptor amd,
            IReadOnlyList<Color> presetLegendColors);

        IAbstractMeasurementDescriptorViewModel Create(IViewModel diagViewModel,
            IMeasurementDescriptorGroupViewModel parent,
            IKnownDeviceNode model,
            IAbstractMeasurementDescriptor amd,
            IReadOnlyList<Color> presetLegendColors);
    }
}
