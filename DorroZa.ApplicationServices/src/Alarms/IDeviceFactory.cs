/*
 * Declares creating an IDevice from a known device node of the model.
 */
using DorroZa.Models;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.ApplicationServices.Alarms
{
    public interface IDeviceFactory
    {
        IDevice Create(IKnownDeviceNode deviceNode);
    }
}
