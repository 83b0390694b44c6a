/*
 * Represents an alarm raised when a device's SNR value leaves its normal state. It records that
 * state and, optionally, the evaluation that cancelled it. Labels use the lowercased enum name,
 * e.g. a state named X gives "SNR value is x". On automatic deactivation, CancellingAlarmState
 * decides whether the closing label says the value returned to normal or swung high or low. It
 * must therefore be set before Deactivate to show in the label. Both values are stored in XML as
 * enum names and read back with Enum.Parse.
 */
using System;
using System.Net;
using System.Xml.Linq;
using DorroZa.ApplicationServices.Alarms.Thresholds;

namespace DorroZa.ApplicationServices.Alarms
{
	public class SnrAlarm : Alarm
	{
		public SnrState AlarmState { get; set; }

		/// <summary>
		/// Null means the value simply returned to normal.
		/// </summary>
		public SnrEvaluation? CancellingAlarmState { get; set; }

		public SnrAlarm()
		{
		}

		public SnrAlarm( DateTime timestampUtc, SnrState alarmState, IPAddress deviceAddress, string hostname,
			string location ) : base( timestampUtc, deviceAddress, hostname, location,
			String.Format( "SNR value is {0}", alarmState.ToString().ToLower() ) )
		{
			AlarmState = alarmState;
		}

		/// <summary>
		/// The alarm was cancelled because the SNR value became normal.
		/// </summary>
		public override void Deactivate( DateTime timeUtc )
		{
			// E.g. with CancellingAlarmState High, the label ends "but transitioned to high."
			Deactivate( timeUtc, String.Format( "SNR value was {0}, {1}", AlarmState.ToString().ToLower(), GetCancellationsDescription() ) );
		}

		/// <summary>
		/// The alarm was deactivated manually.
		/// </summary>
		public override void ManuallyDeactivate( DateTime timeUtc )
		{
			Deactivate( timeUtc, String.Format( "SNR value was {0} (deactivated by operator)", AlarmState.ToString().ToLower() ) );
		}

		#region Serialization helpers

		private string GetCancellationsDescription()
		{
			// Comparing a null nullable with a value gives false, so a null state falls through to
			// "but is now normal."
			if( CancellingAlarmState == SnrEvaluation.High )
				return "but transitioned to high.";

			if( CancellingAlarmState == SnrEvaluation.Low )
				return "but transitioned to low.";

			return "but is now normal.";
		}

		public override void SerializeTo( XElement element )
		{
			base.SerializeTo( element );

			element.Add( new XElement( "AlarmState", AlarmState.ToString() ) );

			// Omitted when null, and a missing element reads back as null.
			if( CancellingAlarmState.HasValue )
				element.Add( new XElement( "CancellingAlarmState", CancellingAlarmState.ToString() ) );
		}

		public override void DeserializeFrom( XElement element )
		{
			base.DeserializeFrom( element );

			XElement alarmStateElement = element.Element( "AlarmState" );
			if( alarmStateElement == null )
				throw new System.IO.IOException( "AlarmState element of SnrAlarm is missing." );

			// Enum.Parse throws on an unrecognized name, so one bad stored state fails the whole
			// load.
			AlarmState = (SnrState) Enum.Parse( typeof( SnrState ), alarmStateElement.Value );

			XElement cancellingAlarmStateElement = element.Element( "CancellingAlarmState" );
			CancellingAlarmState = cancellingAlarmStateElement == null ? default( SnrEvaluation? ) :
				(SnrEvaluation) Enum.Parse( typeof( SnrEvaluation ), cancellingAlarmStateElement.Value );
		}

		#endregion
	}
}
