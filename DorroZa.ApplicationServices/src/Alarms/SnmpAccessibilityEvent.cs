/*
 * Turns one SNMP reachability result for a device into at most one alarm change in the shared
 * alarm repository. A reachable result deactivates the latest active SNMP accessibility alarm for
 * the peer's IP address. An unreachable result adds a new alarm only when none is active. Process
 * returns true only when it closed or added an alarm, and the log record ends with "SNMP
 * Accessible" or "SNMP Inaccessible".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace DorroZa.ApplicationServices.Alarms
{
	public class SnmpAccessibilityEvent : Event
	{
		private readonly bool m_snmpReachable;
		private readonly IAlarmRepository m_alarmRepository;

		public SnmpAccessibilityEvent( IDevice peerDevice, bool snmpReachable, DateTime timestampUtc, IAlarmRepository alarmRepository )
			: base( peerDevice, timestampUtc )
		{
			if( alarmRepository == null )
				throw new ArgumentNullException( "alarmRepository" );

			m_snmpReachable = snmpReachable;
			m_alarmRepository = alarmRepository;
		}

		public bool SNMPReachable
		{
			get { return m_snmpReachable; }
		}

		/// <summary>
		/// At the event processing time, either (1) canceling the latest active alarm, or (2) raising a new alarm
		/// </summary>
		public override bool Process()
		{
			// Here the flag is true on the closing branch, which is the reverse of the baseline
			// events.
			if( m_snmpReachable )
			{
				Alarm lastActiveAlarm = FindLastActiveAlarmFor( PeerDevice.IPAddress );
				if( lastActiveAlarm == null )
					return false;

				lastActiveAlarm.Deactivate( TimestampUtc );
				return true;
			}
			else
			{
				// No second alarm is added while an earlier unreachable alarm for this address is
				// still active.
				if( FindLastActiveAlarmFor( PeerDevice.IPAddress ) != null )
					return false;

				m_alarmRepository.Add( new SnmpAccessibilityAlarm( TimestampUtc, 
					PeerDevice.IPAddress, PeerDevice.Hostname, PeerDevice.Location ) );
				return true;
			}
		}

		private Alarm FindLastActiveAlarmFor( IPAddress peerAddress )
		{
			// If several active alarms match, the last one in repository order is chosen.
			return m_alarmRepository.LastOrDefault<SnmpAccessibilityAlarm>( a => a.IsActive && a.DeviceAddress.Equals( peerAddress ) );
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
				yield return String.Format( "SNMP {0}", m_snmpReachable ? "Accessible" : "Inaccessible" );
			}
		}
	}
}
