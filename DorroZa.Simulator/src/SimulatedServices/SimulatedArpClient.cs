using System;
using System.Linq;
using System.Net;
using DorroZa.Common;
using DorroZa.Services;

namespace DorroZa.Simulator.SimulatedServices
{
	public class SimulatedArpClient : IArpClient
	{
		readonly ISimulatorApplication m_simulatorApplication;


		public SimulatedArpClient(ISimulatorApplication simulatorApplication)
		{
			if (simulatorApplication == null) throw new ArgumentNullException("simulatorApplication");

			m_simulatorApplication = simulatorApplication;
		}


		/// <summary>
		/// Returns null when the address is outside every host subnet, has no device interface, or
		/// the port has no MAC-type LLDP id.
		/// </summary>
		public MacAddress Resolve(IPAddress ipAddress)
		{
			using (m_simulatorApplication.BeginReadTransaction())
			{
				// Get the DorroZa host interface
				var dorroZa = m_simulatorApplication.Topology.DorroZaHost;
				// Throws if more than one host interface covers the address.
				var localInterface = dorroZa.Interfaces.SingleOrDefault(i => i.Address.Includes(ipAddress));
				if (localInterface == null) return null;
				// The host's own address resolves to its own MAC without consulting any device.
				if (localInterface.Address.IpAddress.Equals(ipAddress))
				{
					return localInterface.Mac;
				}

				// Get the device interface with the given IP address
				var subnet = m_simulatorApplication.Topology.Network.Subnets.Single(s => s.HostInterfaces.Any(i => i == localInterface));
				var otherInterface = subnet.DeviceInterfaces.FirstOrDefault(i => i.Address.IpAddress.Equals(ipAddress));
				if (otherInterface == null) return null;

				// Get the first port in the corresponding device VLAN
				var port = otherInterface.Device.Vlans.SingleOrDefault(v => v.Interface.Name == otherInterface.Name)
					.PortConfigurations.Select(pc => pc.Port).FirstOrDefault();
				var lldpPort = (port == null) ? null : port.LldpPortId;
				if (lldpPort == null) return null;

				// Try to convert the LLDP relationship to a MAC address
				if (lldpPort.Type == LldpPortIdType.MacAddress)
				{
					return new MacAddress(lldpPort.Value);
				}

				return null;
			}
		}
	}
}
