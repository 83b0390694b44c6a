/*
 * Builds a read-only snapshot of a known device node for alarm processing. The constructor reads
 * the node's identity, addressing, effective credentials, firmware and model once, and wraps each
 * vendor port as a Port. Later changes to the node's properties therefore do not show up through
 * this object's properties.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.ApplicationServices.Alarms
{
	public class Device : IDevice
	{
		public Device( IKnownDeviceNode deviceNode )
		{
			if( deviceNode == null )
				throw new ArgumentNullException( nameof( deviceNode ) );

			this.Id = deviceNode.Id;
			this.IPAddress = deviceNode.IPAddress;
			this.Hostname = deviceNode.Hostname;
			this.Location = deviceNode.Location;
			// OfType drops any port that is not an IVendorPort. ToArray runs the projection once,
			// so every read of Ports sees the same Port objects.
			this.Ports = deviceNode.Ports.OfType<IVendorPort>().Select(p => new Port( p )).ToArray();
			this.ChassisId = deviceNode.ChassisId;
			// The effective admin password and SNMP read community are stored, not any other
			// variant the node may hold.
			this.AdminPassword = deviceNode.EffectiveAdminPassword;
			this.SnmpReadCommunity = deviceNode.EffectiveSnmpReadCommunity;
			this.FirmwareVersion = deviceNode.FirmwareVersion;
			this.Family = deviceNode.Family;
			this.Model = deviceNode.Model;
		}

		public Guid Id { get; }
		public IPAddress IPAddress { get; }
		public string Hostname { get; }
		public string Location { get; }
		public IReadOnlyCollection<IPort> Ports { get; }
		public string Family { get; }
		public string Model { get; }
		public LldpChassisId ChassisId { get; }
		public string AdminPassword { get; }
		public string SnmpReadCommunity { get; }
		public Common.Version FirmwareVersion { get; }
	}
}
