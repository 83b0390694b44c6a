/*
 * Declares generating addresses from a template and setting them on scanned IP-config devices
 * through a network adapter, with status text reported through a callback.
 */
using System;
using DorroZa.Services;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Models.ProjectTemplates;

namespace DorroZa.ApplicationServices.ProjectTemplates.NetworkBuilder.Internal
{
    public interface IAddressResetterService
    {
        void GenerateAndSetAddresses(IProjectTemplate template, IpConfigScannedDevice[] scannedDevices, INetworkAdapter networkAdapter, Action<string> statusCallback);
    }
}
