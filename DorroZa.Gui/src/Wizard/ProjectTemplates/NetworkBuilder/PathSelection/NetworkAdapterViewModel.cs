/*
 * Wraps a non-null network adapter model for display, exposing its name, description and CIDR
 * addresses as strings.
 */
using System;
using System.Linq;
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.Wizard.ProjectTemplates.NetworkBuilder.PathSelection {
  public class NetworkAdapterViewModel {
    public NetworkAdapterViewModel(INetworkAdapter model) {
      if (model == null) throw new ArgumentNullException("model");

      Model = model;
    }

    public INetworkAdapter Model { get; }

    public string FirstNonLinkLocalCidrAddress {
      get {
        var firstNonLinkAddress = Model.CidrAddresses
            .FirstOrDefault(addr => !CidrAddress.LinkLocalNetworkAddress.Includes(addr.IpAddress))?
            .IpAddress.ToString();

        // Prefers the first address outside the link-local network; if every address is
        // link-local, it falls back to the first one, and it yields null when there are none.
        return firstNonLinkAddress ?? Model.CidrAddresses.FirstOrDefault()?.IpAddress.ToString();
      }
    }

    public string CidrAddressesAsText => string.Join(", ", Model.CidrAddresses.Select(a => a.ToString()));
    
    public string Name => Model.Name;
    public string Description => Model.Description;
  }
}
