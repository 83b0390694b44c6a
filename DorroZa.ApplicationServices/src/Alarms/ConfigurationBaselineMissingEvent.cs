using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace DorroZa.ApplicationServices.Alarms
{
	/// <summary>
	/// Event reporting whether a device's configuration baseline is missing; Process raises or
	/// clears the matching alarm.
	/// </summary>
	public class ConfigurationBaselineMissingEvent : Event
	{
		private readonly bool m_baselineIsMissing;
		private readonly IAlarmRepository m_alarmRepository;

		public ConfigurationBaselineMissingEvent( IDevice peerDevice, DateTime timestampUtc, bool baselineIsMissing, 
			IAlarmRepository alarmRepository ) : base( peerDevice, timestampUtc )
		{
			if( alarmRepository == null )
				throw new ArgumentNullException( "alarmRepository" );

			m_baselineIsMissing = baselineIsMissing;
			m_alarmRepository = alarmRepository;
		}

		/// <summary>
		/// At the event processing time, either (1) canceling the latest active alarm, or (2) raising a new alarm.
		/// Returns false if no new alarm was raised and no alarm was cancelled.
		/// </summary>
		public override bool Process()
		{
			// Baseline present: clears only the newest active missing-baseline alarm for this
			// address. Returns false when none is active.
			if( !m_baselineIsMissing )
			{
				Alarm lastActiveAlarm = FindLastActiveAlarmFor( PeerDevice.IPAddress );
				if( lastActiveAlarm == null )
					return false;

				lastActiveAlarm.Deactivate( TimestampUtc );
				return true;
			}
			else // baseline is missing
			{
				// Keeps at most one active alarm per address, so a repeated "missing" report
				// returns false and adds nothing.
				if( FindLastActiveAlarmFor( PeerDevice.IPAddress ) != null ) // there's still an active alarm because baseline was missing
					return false;

				m_alarmRepository.Add( new ConfigurationBaselineMissingAlarm( TimestampUtc,
					PeerDevice.IPAddress, PeerDevice.Hostname, PeerDevice.Location ) );
				return true;
			}
		}

		private Alarm FindLastActiveAlarmFor( IPAddress peerAddress )
		{
			// Looks only at ConfigurationBaselineMissingAlarm entries, so alarms of other kinds
			// for the same device are untouched.
			return m_alarmRepository.LastOrDefault<ConfigurationBaselineMissingAlarm>( a => a.IsActive && a.DeviceAddress.Equals( peerAddress ) );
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
				yield return String.Format( "Configuration baseline is missing: {0}", m_baselineIsMissing );
			}
		}
	}
}
