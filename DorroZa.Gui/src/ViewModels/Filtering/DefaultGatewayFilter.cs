/*
 * Builds one filter choice for each distinct default gateway address found on device nodes, plus a
 * choice for devices that have no gateway. Filter turns the nodes into their gateways, sorts them
 * by text, removes duplicates and pairs each address with a predicate from MakeFilter.
 * DefaultGatewayFilterInstance holds the address for display and compares choices by that display
 * text.
 */
using GalaSoft.MvvmLight.Messaging;
using DorroZa.ApplicationServices;
using DorroZa.ApplicationServices.Filtering;
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace DorroZa.Gui.ViewModels.Filtering
{
    public class DefaultGatewayFilter
        : FilterBase<DefaultGatewayFilterInstance>
    {
        public DefaultGatewayFilter(
            IGlobalState globalState,
            INetwork network,
            IMessenger messenger
        )
            : base(globalState, network, messenger) { }

        /// <summary>
        /// Null gateways are kept, so a device without a gateway adds a null entry. The sort key
        /// maps null to an empty string, which sorts before any address text. Distinct uses
        /// IPAddress value equality, so devices that share a gateway produce one choice.
        /// </summary>
        protected override IEnumerable<DefaultGatewayFilterInstance> Filter(IEnumerable<INetworkNode> nodes)
        {
            return nodes
                .OfType<IDeviceNode>()
                .Select(node => node.DefaultGateway)
                .OrderBy(defaultGateway => (defaultGateway?.ToString() ?? ""))
                .Distinct()
                .Select(defaultGateway => new DefaultGatewayFilterInstance(defaultGateway, MakeFilter(defaultGateway)));
        }

        private IFilterExpression MakeFilter(IPAddress defaultGateway)
        {
            // Nodes that are not devices never match. A null choice matches only devices whose
            // gateway is null; a non-null choice matches through IPAddress.Equals, and the null
            // checks keep Equals away from null.
            return new FilterExpression(
                node => (node is IDeviceNode) && (
                    defaultGateway == null && ((IDeviceNode)node).DefaultGateway == null ||
                    (defaultGateway != null && ((IDeviceNode)node).DefaultGateway != null && defaultGateway.Equals(((IDeviceNode)node).DefaultGateway))
                )
            );
        }
    }


    public class DefaultGatewayFilterInstance
        : Base
    {
        private readonly IPAddress m_defaultGatewayAddress;

        public DefaultGatewayFilterInstance(
            IPAddress defaultGatewayAddress,
            IFilterExpression filterExpression
        )
            : base(filterExpression)
        {
            if (filterExpression == null)
                throw new ArgumentNullException("filterExpression");

            m_defaultGatewayAddress = defaultGatewayAddress;
        }

        public string DefaultGatewayAddress
        {
            get
            {
                // A null address reads "None", so the label is never null.
                return ((m_defaultGatewayAddress != null) ? m_defaultGatewayAddress.ToString() : "None");
            }
        }

        public override bool Equals(Base obj)
        {
            if (this == obj)
                return true;

            if (obj == null)
                return false;

            if (obj.GetType() != GetType())
                return false;

            // A null-address choice reads "None" on both sides, so two such choices compare equal.
            return DefaultGatewayAddress.Equals(((DefaultGatewayFilterInstance)obj).DefaultGatewayAddress);
        }
    }
}
