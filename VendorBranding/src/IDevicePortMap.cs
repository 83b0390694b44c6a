/*
 * Maps port names to screen positions on a device image, using WPF Points.
 */
using System.Collections.Generic;
using System.Windows;

namespace VendorBranding
{
    public interface IDevicePortMap
    {
        IDictionary<string, Point> PortPositions { get; }
    }
}
