/*
 * Exposes the vendor's default settings, created once per instance.
 */
using VendorBranding;

namespace DorroZa.Vendor
{
	public class VendorApplicationLogic : IVendorApplicationLogic
	{
		public IDefaultSettings DefaultSettings { get; } = new DefaultSettings();
	}
}
