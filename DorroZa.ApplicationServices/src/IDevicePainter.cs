/*
 * Declares producing WPF BitmapSource images. It has fixed images for unknown and host devices,
 * and draws devices by model name or node, optionally with a port-name-to-flag map that marks
 * highlighted ports.
 */
using System.Collections.Generic;
using System.Windows.Media.Imaging;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.ApplicationServices
{
    public interface IDevicePainter
    {
        BitmapSource UnknownDevice { get; }
        BitmapSource HostDevice { get; }
        BitmapSource DrawDevice(string modelName);
        BitmapSource DrawDevice(IDeviceNode node);
        BitmapSource DrawDevice(IDeviceNode node, IDictionary<string, bool> highLightedPorts);
        BitmapSource DrawNode(INetworkNode node);
    }
}
