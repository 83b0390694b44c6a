/*
 * Creates syslog device view models either from a device node or from a bare IP address, in which
 * case hostname and location are empty; the messages become the initial log text.
 */
using System.Collections.Generic;
using DorroZa.ApplicationServices.Syslog;
using DorroZa.Models.PhysicalNetwork;
using System.Net;

namespace DorroZa.Gui.ViewModels.BottomTabs.Syslog
{
    public class DeviceViewModelFactory : IDeviceViewModelFactory
    {
        public IDeviceViewModel Create(IDeviceNode deviceNode, IEnumerable<Message> messages)
        {
            return new DeviceViewModel(messages, deviceNode);
        }

        public IDeviceViewModel Create(IPAddress address, IEnumerable<Message> messages)
        {
            return new DeviceViewModel(messages, address);
        }
    }
}
