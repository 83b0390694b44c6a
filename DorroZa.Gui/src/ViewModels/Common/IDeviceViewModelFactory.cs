/*
 * Builds an editable device view model for a parent list and a known node. The second overload
 * also takes a function from a device and a string to a string, the same type as the list's
 * DevicePropertyValidator.
 */
using System;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.Common
{
    public interface IDeviceViewModelFactory
    {
        IDeviceViewModel Create(
            ISortableDeviceListViewModel parentList,
            IKnownDeviceNode node);

        IDeviceViewModel Create(
            ISortableDeviceListViewModel parentList,
            IKnownDeviceNode node,
            Func<IDeviceViewModel, string, string> propertyValidator);
    }
}
