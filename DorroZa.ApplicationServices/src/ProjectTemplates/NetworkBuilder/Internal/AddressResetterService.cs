/*
 * Assigns fresh IP addresses to scanned devices inside the adapter's first CIDR subnet. It
 * collects the addresses the template graph and its reserved list already use and checks that the
 * subnet has room for every device. It then walks the usable host range in ascending order and
 * hands each device, in array order, the next free address through the IP-config service,
 * reporting progress through the callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using DorroZa.Common;
using DorroZa.Common.IpConfig;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Models.ProjectTemplates;
using DorroZa.Services;

namespace DorroZa.ApplicationServices.ProjectTemplates.NetworkBuilder.Internal
{
    public class AddressResetterService : IAddressResetterService
    {
        private readonly DorroZa.Common.IpConfig.IService m_ipConfigService;

        public AddressResetterService(DorroZa.Common.IpConfig.IService ipConfigService)
        {
            if (ipConfigService == null)
            {
                throw new ArgumentNullException(nameof(ipConfigService));
            }
            m_ipConfigService = ipConfigService;
        }

        public void GenerateAndSetAddresses(IProjectTemplate projectTemplate, IpConfigScannedDevice[] scannedDevices, INetworkAdapter networkAdapter, Action<string> statusCallback)
        {
            // A HashSet, so an address that is both a vertex address and a reserved address counts
            // only once in the capacity check.
            var unavailableAddresses = new HashSet<IPAddress>(projectTemplate.Graph.Vertices.Select(d => d.IPAddress).Concat(projectTemplate.ReservedAddresses));
            var interfaceAddress = networkAdapter.CidrAddresses.First();
            var addressRange = new IPAddressRange(interfaceAddress.NetworkAddress.IpAddress.Increment(), interfaceAddress.BroadcastAddress.Decrement());
            // Capacity is the range length, minus the taken addresses, minus one for the adapter's
            // own address. Each term removes at least as many addresses as the filter below skips,
            // so passing this check leaves MoveNext enough addresses for all devices.
            if (addressRange.Length - unavailableAddresses.Count - 1 < scannedDevices.Length)
            {
                throw new ArgumentException("The configured network interface address cannot hold the found devices " +
                                            $"(network = {interfaceAddress.NetworkAddress} " + 
                                            $"(max deployment size is {CalculateMaxSize(interfaceAddress, unavailableAddresses)} devices), number of devices = {scannedDevices.Length})");
            }
            using (var enumerator = addressRange.Where(address => !Equals(interfaceAddress.IpAddress, address) && !unavailableAddresses.Contains(address)).GetEnumerator())
            {
                var index = 1;
                foreach (var scannedDevice in scannedDevices)
                {
                    statusCallback($"Setting unique IP addresses on device {index} of {scannedDevices.Length}...");
                    enumerator.MoveNext();
                    var defaultGateway = enumerator.Current;
                    statusCallback($"Setting IP address {defaultGateway} on device with MAC {scannedDevice.LldpChassisId.Value}");
                    m_ipConfigService.SetAllVerified(interfaceAddress, scannedDevice.IP, new MacAddress(scannedDevice.LldpChassisId.Value), defaultGateway, interfaceAddress.Netmask, "", "", null, TimeSpan.FromSeconds(2), 2);
                    index++;
                }
            }
        }

        /// <summary>
        /// Uses the same arithmetic as the check, applied to the whole address space: a /24 with
        /// 256 addresses and 10 taken gives 256 - 2 - 1 - 10 = 243.
        /// </summary>
        private uint CalculateMaxSize(CidrAddress cidrAddress, HashSet<IPAddress> unavailableAddresses)
        {
            return (uint) (cidrAddress.AddressSpaceSize - 2 - 1 - unavailableAddresses.Count);
        }
    }
}
