/*
 * Per-device access row: wraps the original node, shows its chassis ID and IP read-only, and
 * allows credential edits.
 */
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.Dialogs.DeviceAccess
{
    public interface IDeviceViewModel 
    {
        IDeviceNode OriginalNode { get; }
        string LldpChassisId { get; }
        string IPAddress { get; }
        string SnmpReadCommunity { set; get; }
        string AdminPassword { set; get; }
    }
}
