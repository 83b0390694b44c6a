/*
 * Turns one report of whether a device's configuration differs from its baseline into at most one
 * alarm change in the shared alarm repository. Process looks up the latest active
 * baseline-difference alarm for the peer's IP address. A report with no difference deactivates
 * that alarm. A report with a difference adds a new alarm only when none is active, so repeated
 * reports never stack alarms. TextualRepresentation adds the detected flag to the base event
 * fields for the event log.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace DorroZa.ApplicationServices.Alarms
{
	public class ConfigurationBaselineDifferenceEvent : Event
	{
		private readonly bool m_differenceDetected;
		private readonly IAlarmRepository m_alarmRepository;

		public ConfigurationBaselineDifferenceEvent( IDevice peerDevice, DateTime timestampUtc, bool differenceDetected,
			IAlarmRepository alarmRepository ) : base( peerDevice, timestampUtc )
		{
			if( alarmRepository == null )
				throw new ArgumentNullException( "alarmRepository" );

			m_differenceDetected = differenceDetected;
			m_alarmRepository = alarmRepository;
		}

		/// <summary>
		/// At the event processing time, either (1) canceling the latest active alarm, or (2) raising a new alarm
		/// </summary>
		public override bool Process()
		{
			// With no difference, the found alarm is closed using the event's own timestamp, not
			// the processing time. Returns false when nothing was active, which tells the caller
			// the event changed nothing.
			if( !m_differenceDetected )
			{
				Alarm lastActiveAlarm = FindLastActiveAlarmFor( PeerDevice.IPAddress );
				if( lastActiveAlarm == null )
					return false;

				lastActiveAlarm.Deactivate( TimestampUtc );
				return true;
			}
			else // difference occurred
			{
				// Keeps at most one active alarm of this type per device address.
				if( FindLastActiveAlarmFor( PeerDevice.IPAddress ) != null ) // there's still an active alarm
					return false;

				m_alarmRepository.Add( new ConfigurationBaselineDifferenceAlarm( TimestampUtc,
					PeerDevice.IPAddress, PeerDevice.Hostname, PeerDevice.Location ) );
				return true;
			}
		}

		private Alarm FindLastActiveAlarmFor( IPAddress peerAddress )
		{
			// Only alarms of this type are searched, so other alarm kinds on the same device are
			// never closed here.
			return m_alarmRepository.LastOrDefault<ConfigurationBaselineDifferenceAlarm>( a => a.IsActive && a.DeviceAddress.Equals( peerAddress ) );
		}

		public override IEnumerable<string> TextualRepresentation
		{
			get
			{
				return base.TextualRepresentation.Concat( InternalTextualRepresentation );
			}
		}

		private IEnumerable<string> InternalTextualRepresentation
		{
			get
			{
				// Adds a single field after the base fields, e.g. "Difference detected: True".
				yield return String.Format( "Difference detected: {0}", m_differenceDetected );
			}
		}
	}
}
