using System;
using System.Net;

namespace DorroZa.ApplicationServices.Alarms
{
	/// <summary>
	/// Alarm raised while a device cannot be reached over SNMP.
	/// </summary>
	public class SnmpAccessibilityAlarm : Alarm
	{
		public SnmpAccessibilityAlarm( DateTime timestampUtc, IPAddress deviceAddress, string hostname,
			string location) : base( timestampUtc, deviceAddress, hostname, location, "SNMP inaccessible" )
		{
		}

		/// <summary>
		/// Parameterless constructor for deserialization; the base DeserializeFrom fills the state.
		/// </summary>
		public SnmpAccessibilityAlarm()
		{
		}

		/// <summary>
		/// The alarm was cancelled because the device became accessible over SNMP.
		/// </summary>
		public override void Deactivate( DateTime timeUtc )
		{
			Deactivate( timeUtc, "SNMP accessible (was inaccessible)" );
		}

		/// <summary>
		/// The alarm was deactivated manually.
		/// </summary>
		public override void ManuallyDeactivate( DateTime timeUtc )
		{
			// Manual deactivation may leave the device still unreachable; the label says an
			// operator closed it.
			Deactivate( timeUtc, "SNMP inaccessible (deactivated by operator)" );
		}
	}
}
