/*
 * Represents an alarm raised when a device's temperature leaves its normal state. It records that
 * state and, optionally, the evaluation that cancelled it. Labels use the lowercased enum name,
 * e.g. a state named X gives "Temperature is x". On automatic deactivation, CancellingAlarmState
 * decides whether the closing label says normal, high or low. It must therefore be set before
 * Deactivate for the label to name the swing. Both values are stored in XML as enum names and read
 * back with Enum.Parse.
 */
using System;
using System.Net;
using System.Xml.Linq;
using DorroZa.ApplicationServices.Alarms.Thresholds;

namespace DorroZa.ApplicationServices.Alarms
{
	public class TemperatureAlarm : Alarm
	{
		public TemperatureState AlarmState { get; set; }

		/// <summary>
		/// Null means the temperature simply returned to normal.
		/// </summary>
		public TemperatureEvaluation? CancellingAlarmState { get; set; }

		public TemperatureAlarm()
		{
		}

		public TemperatureAlarm( DateTime timestampUtc, TemperatureState alarmState, IPAddress deviceAddress,
			string hostname, string location ) : base( timestampUtc, deviceAddress, hostname, location,
			String.Format( "Temperature is {0}", alarmState.ToString().ToLower() ) ) 
		{
			AlarmState = alarmState;
		}

		/// <summary>
		/// The alarm was cancelled because the temperature became normal.
		/// </summary>
		public override void Deactivate( DateTime timeUtc )
		{
			// E.g. with CancellingAlarmState Low, the label ends "but transitioned to low."
			Deactivate( timeUtc, String.Format( "Temperature was {0}, {1}", AlarmState.ToString().ToLower(), GetCancellationsDescription() ) );
		}

		#region Serialization helpers

		private string GetCancellationsDescription()
		{
			// A null CancellingAlarmState matches neither comparison and gives "but is now
			// normal."
			if( CancellingAlarmState == TemperatureEvaluation.High )
				return "but transitioned to high.";

			if( CancellingAlarmState == TemperatureEvaluation.Low )
				return "but transitioned to low.";

			return "but is now normal.";
		}

		/// <summary>
		/// The alarm was deactivated manually.
		/// </summary>
		public override void ManuallyDeactivate( DateTime timeUtc )
		{
			// The manual label drops any cancellation detail and keeps only the alarm state.
			Deactivate( timeUtc, String.Format( "Temperature was {0} (deactivated by operator)", AlarmState.ToString().ToLower() ) );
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
				throw new System.IO.IOException( "AlarmState element of TemperatureAlarm is missing." );

			// A missing AlarmState element raises IOException above, and an unrecognized name
			// makes Enum.Parse throw.
			AlarmState = (TemperatureState) Enum.Parse( typeof( TemperatureState ), alarmStateElement.Value );

			XElement cancellingAlarmStateElement = element.Element( "CancellingAlarmState" );
			CancellingAlarmState = cancellingAlarmStateElement == null ? default( TemperatureEvaluation? ) :
				(TemperatureEvaluation) Enum.Parse( typeof( TemperatureEvaluation ), cancellingAlarmStateElement.Value );
		}
		#endregion
	}
}
