/*
 * Wraps a network adapter for display, exposing its name, its description, its addresses joined as
 * text and one preferred address.
 */
using System;
using System.Linq;
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels
{
    public class NetworkAdapterViewModel
    {
        public NetworkAdapterViewModel(INetworkAdapter model)
        {
            if (model == null) throw new ArgumentNullException("model");
            Model = model;
        }

        public INetworkAdapter Model { get; }

        public string FirstNonLinkLocalCidrAddress
        {
            get
            {
                // Prefers the first address outside the LinkLocalNetworkAddress range and falls
                // back to the first address of any kind. If A lies inside that range and B
                // outside, B is returned, while with only A, A is returned. With no addresses the
                // result is null.
                var result = Model.CidrAddresses.FirstOrDefault(addr => !CidrAddress.LinkLocalNetworkAddress.Includes(addr.IpAddress))?.IpAddress.ToString();
                if (result == null)
                {
                    result = Model.CidrAddresses.FirstOrDefault()?.IpAddress.ToString();
                }
                return result;
            }
        }
        /// <summary>
        /// Comma-separated form of every address; an empty string when there are none.
        /// </summary>
        public string CidrAddressesAsText => string.Join(", ", Model.CidrAddresses.Select(a => a.ToString()));
        public string Name => Model.Name;
        public string Description => Model.Description;
    }
}
