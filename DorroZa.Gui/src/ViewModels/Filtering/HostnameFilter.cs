/*
 * Builds one filter choice per distinct device hostname, compared without regard to case.
 * HostnameFilterInstance carries the hostname, its display label and the matching expression. A
 * missing hostname is folded into the empty string, so all such devices share a single "(Not set)"
 * choice.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight.Messaging;
using DorroZa.ApplicationServices;
using DorroZa.ApplicationServices.Filtering;
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.Filtering
{
    public class HostnameFilter : FilterBase<HostnameFilterInstance>
    {
        public HostnameFilter(IGlobalState globalState, INetwork network, IMessenger messenger)
            : base(globalState, network, messenger)
        {
        }

        protected override IEnumerable<HostnameFilterInstance> Filter(IEnumerable<INetworkNode> nodes)
        {
            // OrderBy and Distinct use the same case-insensitive comparer, so "Core" and "core"
            // collapse into one entry. The spelling that comes first in the stable sort is the one
            // kept.
            return nodes.OfType<IDeviceNode>()
                .Select(node => node.Hostname ?? "")
                .OrderBy(hostname => hostname, StringComparer.OrdinalIgnoreCase)
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .Select(hostname => new HostnameFilterInstance(hostname, string.IsNullOrEmpty(hostname) ? "(Not set)" : hostname, MakeFilter(hostname)));
        }

        private IFilterExpression MakeFilter(string hostname)
        {
            // The node's hostname is normalized the same way Filter does it, so the "" choice
            // matches devices whose hostname is null. Nodes that are not devices also normalize to
            // "" and match that choice.
            return new FilterExpression(node => string.Equals(NormalizeString((node as IDeviceNode)?.Hostname), hostname, StringComparison.OrdinalIgnoreCase));
        }

        private string NormalizeString(string s) => s ?? "";
    }

    public class HostnameFilterInstance : Base
    {
        public HostnameFilterInstance(string hostname, string label, IFilterExpression filterExpression)
            : base(filterExpression)
        {
            if (hostname == null)
                throw new ArgumentNullException("hostname");
            if (label == null)
                throw new ArgumentNullException("label");
            if (filterExpression == null)
                throw new ArgumentNullException("filterExpression");

            Hostname = hostname;
            Label = label;
        }
        public string Hostname { get; }
        public string Label { get; }

        /// <summary>
        /// Equality compares the exact, case-sensitive Hostname and Label but not the filter
        /// expression. A null argument, or one of another runtime type, is unequal.
        /// </summary>
        public override bool Equals(Base obj)
        {
            if (this == obj)
                return true;
            if (obj == null)
                return false;
            if (obj.GetType() != GetType())
                return false;

            return Hostname.Equals(((HostnameFilterInstance) obj).Hostname) &&
                   Label.Equals(((HostnameFilterInstance) obj).Label);
        }
    }
}
