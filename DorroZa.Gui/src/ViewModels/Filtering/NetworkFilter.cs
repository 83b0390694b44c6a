/*
 * Groups device nodes by the network address derived from each device's IP address and netmask. It
 * yields one sorted, distinct instance per network, each with an expression matching devices whose
 * address the network includes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using GalaSoft.MvvmLight.Messaging;
using DorroZa.ApplicationServices;
using DorroZa.ApplicationServices.Filtering;
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.Filtering
{
    public class NetworkFilter : FilterBase<NetworkFilterInstance>
    {
        public NetworkFilter(IGlobalState globalState,
            INetwork network, IMessenger messenger)
            : base(globalState, network, messenger)
        {
        }

        /// <summary>
        /// Sorting and de-duplication rely on the ordering and equality of the NetworkAddress
        /// values.
        /// </summary>
        protected override IEnumerable<NetworkFilterInstance> Filter(IEnumerable<INetworkNode> nodes)
        {
            var networkAddresses =
                nodes.OfType<IDeviceNode>().Select(node => GetCidrAddress(node).NetworkAddress)
                    .OrderBy(networkAddress => networkAddress)
                    .Distinct();
            return networkAddresses.Select(networkAddress =>
                new NetworkFilterInstance(networkAddress, MakeFilter(networkAddress)));
        }

        private CidrAddress GetCidrAddress(IDeviceNode node)
        {
            var subnetMask = node.Netmask ?? IPAddress.Parse("0.0.0.0");
            var deviceAddress = node.IPAddress;
            try
            {
                return new CidrAddress(deviceAddress, subnetMask);
            }
            catch (ArgumentException)
            {
                return new CidrAddress(deviceAddress, IPAddress.Parse("0.0.0.0"));
            }
        }

        /// <summary>
        /// Non-device nodes never match; device nodes match when the network includes their
        /// IPAddress.
        /// </summary>
        private IFilterExpression MakeFilter(CidrAddress networkAddress)
        {
            return new FilterExpression(node => node is IDeviceNode && networkAddress.Includes(((IDeviceNode) node).IPAddress));
        }
    }
}
