using System;
using System.Net;

namespace DorroZa.ApplicationServices.Alarms
{
	/// <summary>
	/// Alarm raised while a device has no configuration baseline. The labels below are shown to the
	/// operator.
	/// </summary>
	public class ConfigurationBaselineMissingAlarm : Alarm
	{
		public ConfigurationBaselineMissingAlarm( DateTime timestampUtc, IPAddress deviceAddress,
			string hostname, string location) :
			base( timestampUtc, deviceAddress, hostname, location, "Configuration baseline is missing" )
		{
		}

		/// <summary>
		/// Parameterless constructor for deserialization; the base DeserializeFrom fills the state.
		/// </summary>
		public ConfigurationBaselineMissingAlarm()
		{
		}

		/// <summary>
		/// The alarm was cancelled because the configuration baseline appeared.
		/// </summary>
		public override void Deactivate( DateTime timeUtc )
		{
			Deactivate( timeUtc, "Configuration baseline not missing (was missing)" );
		}

		/// <summary>
		/// The alarm was deactivated manually.
		/// </summary>
		public override void ManuallyDeactivate( DateTime timeUtc )
		{
			// Manual deactivation ends the alarm even though the baseline may still be missing;
			// the label records that.
			Deactivate( timeUtc, "Configuration baseline not missing (was deactivated by operator)" );
		}
	}
}
