/*
 * Builds a syslog device view model from either a known device node or a bare IP address. Both
 * overloads also take a sequence of syslog messages.
 */
using System.Collections.Generic;
using System.Net;
using DorroZa.ApplicationServices.Syslog;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.BottomTabs.Syslog
{
    public interface IDeviceViewModelFactory
    {
        IDeviceViewModel Create(IDeviceNode deviceNode, IEnumerable<Message> messages);

        IDeviceViewModel Create(IPAddress address, IEnumerable<Message> messages);
    }
}
