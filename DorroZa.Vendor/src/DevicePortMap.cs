/*
 * Wraps one model's port-name-to-position dictionary, keeping the caller's dictionary reference as
 * given.
 */
using System.Collections.Generic;
using System.Windows;

namespace DorroZa.Vendor
{
	internal class DevicePortMap : VendorBranding.IDevicePortMap
	{
		public DevicePortMap(IDictionary<string, Point> portPositions)
		{
			PortPositions = portPositions;
		}

		public IDictionary<string, Point> PortPositions { get; }
	}
}
