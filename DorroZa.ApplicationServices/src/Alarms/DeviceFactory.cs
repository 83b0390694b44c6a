/*
 * Creates an alarm-side Device snapshot from a known device node through the IDeviceFactory
 * interface.
 */
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.ApplicationServices.Alarms
{
	public class DeviceFactory : IDeviceFactory
	{
		public IDevice Create( IKnownDeviceNode deviceNode )
		{
			return new Device( deviceNode ); 
		}
	}
}
