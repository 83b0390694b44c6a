/*
 * Base for per-device responses: it holds the device and reads its hostname, location and IP
 * address through to bound views.
 */
using System;
using System.Net;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Security.Hardening.Management
{
    public class ResponseBase : WeViewModelBase
    {
        public string Hostname => Device.Hostname;

        public string Location => Device.Location;

        public IPAddress IPAddress => Device.IPAddress;

        public IVendorDeviceNode Device { get; }

        public ResponseBase(IVendorDeviceNode device)
        {
            // A null device is rejected because every forwarding property dereferences it.
            if (device is null)
            {
                throw new ArgumentNullException(nameof(device));
            }

            this.Device = device;
        }
    }
}
