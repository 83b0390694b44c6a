/*
 * Holds the default VLAN settings as a fixed VlanDefaults instance.
 */
using VendorBranding;

namespace DorroZa.Vendor
{
	public class DefaultSettings : IDefaultSettings
	{
		public IVlanDefaults Vlan { get; } = new VlanDefaults();
	}
}
