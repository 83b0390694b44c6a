using System;
using System.Collections.Generic;
using System.Net;

namespace DorroZa.Common.IpConfig
{
	/// <summary>
	/// This interface provides features for devices in the same network(s) as the current device.
	/// </summary>
	/// <exception cref="ArgumentNullException">Occurs if an arguments that must not be <see langword="null" /> is <see langword="null" />.</exception>
	public interface IService
	{
		/// <summary>
		/// This method scans for all devices in the network of the given address.
		/// </summary>
		/// <param name="networkAdapterAddress">IP address of the network adapter for which the scan should be executed.</param>
		/// <param name="scanTime">Timespan the IService implementation should wait for device responses.</param>
		/// <returns>Returns a collection with all devices in the network.</returns>
		IList<DeviceIdentity> ScanDevices(IPAddress networkAdapterAddress, TimeSpan scanTime);

		/// <summary>
		/// This method scans the device with the given properties for it's details.
		/// </summary>
		/// <param name="interfaceAddress">The address of the interface of the device.</param>
		/// <param name="ipAddress">The IP address of the device to scan.</param>
		/// <param name="mac">The MAC address of the device to scan.</param>
		/// <param name="scanTime">Timespan the IService implementation should wait for device responses.</param>
		/// <returns>Returns the <see cref="DeviceDetails"/> of the device with the given properties.</returns>
		DeviceDetails GetDeviceDetails(CidrAddress interfaceAddress, IPAddress ipAddress, MacAddress mac, TimeSpan scanTime);

		/// <summary>
		/// This method sets all given properties id the device with the given properties is reachable on given interface.
		/// </summary>
		/// <param name="interfaceAddress">The address of the interface of this device.</param>
		/// <param name="ipAddress">The IP address of the device to change.</param>
		/// <param name="mac">The MAC address of the device to change.</param>
		/// <param name="newIpAddress">The new IP address of the device.</param>
		/// <param name="newNetmask">The netmask of the device to set.</param>
		/// <param name="location">The location of the device to set.</param>
		/// <param name="hostname">The hostname of the device to set.</param>
		/// <param name="defaultGateway">The IP address of the default gateway to set.</param>
		void SetAll(CidrAddress interfaceAddress, IPAddress ipAddress, MacAddress mac, IPAddress newIpAddress, IPAddress newNetmask, string location, string hostname, IPAddress defaultGateway);

		/// <summary>
		/// Sets all properties of the device with the given properties and verifies that no one replies to commands on the new values that are <b>not</b> the device itself.<br />
		/// This method throws if the device does not exist or if another device reacts on the new address of the device.
		/// </summary>
		/// <param name="interfaceAddress">The address of the interface of the device.</param>
		/// <param name="ipAddress">The IP address of the device to change.</param>
		/// <param name="mac">The MAC address of the device to change.</param>
		/// <param name="newIpAddress">The new IP address of the device.</param>
		/// <param name="newNetmask">The netmask of the device to set.</param>
		/// <param name="location">The location of the device to set.</param>
		/// <param name="hostname">The hostname of the device to set.</param>
		/// <param name="defaultGateway">The IP address of the default gateway to set.</param>
		/// <param name="timeout">The timeout to wait for other devices to respond.</param>
		/// <param name="maxRetries">Maximum number of retries for every step in the verification.</param>
		void SetAllVerified(CidrAddress interfaceAddress, IPAddress ipAddress, MacAddress mac, IPAddress newIpAddress, IPAddress newNetmask, string location, string hostname, IPAddress defaultGateway, TimeSpan timeout, int maxRetries);

		/// <summary>
		/// If this is true the current system may scan any network, otherwise only the devices directly connected to the current system (their networks to be exact) can be scanned.
		/// </summary>
		bool MayScanAnyNetwork
		{
			// The property has only a getter, so callers cannot switch this mode; it is fixed by
			// the implementation. When it is false, the addresses passed to ScanDevices and as
			// interfaceAddress to the other methods should belong to networks directly connected
			// to this system, or those devices cannot be reached.
			get;
		}
	}
}
