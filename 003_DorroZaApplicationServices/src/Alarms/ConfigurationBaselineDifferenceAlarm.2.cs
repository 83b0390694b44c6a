using System;
using System.Net;

namespace DorroZa.ApplicationServices.Alarms
{
	/// <summary>
	/// Alarm raised while a device's configuration differs from its baseline. The label texts below
	/// are what the operator sees in the alarm list.
	/// </summary>
	public class ConfigurationBaselineDifferenceAlarm : Alarm
	{
		public ConfigurationBaselineDifferenceAlarm( DateTime timestampUtc, IPAddress deviceAddress,
			string hostname, string location ) :
			base( timestampUtc, deviceAddress, hostname, location, "Configuration difference detected" )
		{
		}

		/// <summary>
		/// Parameterless constructor for deserialization; the base DeserializeFrom fills the state.
		/// </summary>
		public ConfigurationBaselineDifferenceAlarm()
		{
		}

		/// <summary>
		/// The alarm was cancelled because the difference disappeared.
		/// </summary>
		public override void Deactivate( DateTime timeUtc )
		{
			Deactivate( timeUtc, "Configuration difference resolved" );
		}

		/// <summary>
		/// The alarm was deactivated manually.
		/// </summary>
		public override void ManuallyDeactivate( DateTime timeUtc )
		{
			// Manual deactivation still ends the alarm, so the label records that an operator
			// closed it rather than the device.
			Deactivate( timeUtc, "Configuration difference resolved (deactivated by operator)" );
		}
	}
}
