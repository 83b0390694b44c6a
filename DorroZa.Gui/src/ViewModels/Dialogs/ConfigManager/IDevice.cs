/*
 * Mutable device summary; the identifier, IP address, hostname and location are all settable.
 */
using System;

namespace DorroZa.Gui.ViewModels.Dialogs.ConfigManager
{
    public interface IDevice
    {
        Guid Id { get; set; }
        String IPAddress { get; set; }
        String Hostname { get; set; }
        String Location { get; set; }
    }
}
