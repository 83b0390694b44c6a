/*
 * Message sent when the icon assigned to an unknown device node changes.
 */
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.ApplicationServices.Clipart
{
    public class ClipartUpdatedMessage
    {
        public ClipartUpdatedMessage(IUnknownDeviceNode node)
        {
            Node = node;
        }

        public IUnknownDeviceNode Node { get; }
    }
}
