/*
 * Groups device nodes by location, compared case-insensitively. Devices with no location are
 * collected under "(Not set)". Each group carries an expression that matches nodes with that
 * location.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GalaSoft.MvvmLight.Messaging;
using DorroZa.ApplicationServices;
using DorroZa.ApplicationServices.Filtering;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.Filtering
{
    public class LocationFilter : FilterBase<LocationFilterInstance>
    {
        public LocationFilter(IGlobalState globalState,
            INetwork network, IMessenger messenger)
            : base(globalState, network, messenger)
        {
        }

        /// <summary>
        /// OrderBy is a stable sort and Distinct keeps the first match. So for "Lab" and "LAB", the
        /// spelling seen first in node order names the group.
        /// </summary>
        protected override IEnumerable<LocationFilterInstance> Filter(IEnumerable<INetworkNode> nodes)
        {
            return nodes.OfType<IDeviceNode>()
                .Select(node => node.Location ?? "")
                .OrderBy(location => location, StringComparer.OrdinalIgnoreCase)
                .Distinct(StringComparer.OrdinalIgnoreCase)
                .Select(location => new LocationFilterInstance(location,
                    string.IsNullOrEmpty(location) ? "(Not set)" : location, MakeFilter(location)));
        }

        /// <summary>
        /// The match ignores case. A non-device node gives a null location, which is normalised to
        /// "", so such nodes match the "(Not set)" group.
        /// </summary>
        private IFilterExpression MakeFilter(string location)
        {
            return new FilterExpression(node =>
                string.Equals(NormalizeString((node as IDeviceNode)?.Location), location,
                    StringComparison.OrdinalIgnoreCase));
        }

        private string NormalizeString(string s)
        {
            return s ?? "";
        }
    }
}
