/*
 * Represents a link-down alarm for a single device port, identified by its LLDP port ID and named
 * by port name in labels. Automatic deactivation names the port in the closing label; manual
 * deactivation does not. The port ID and name are stored as XML child elements. When reading,
 * PortId is required and a missing PortName becomes an empty string.
 */
using System;
using System.Net;
using System.Xml.Linq;
using DorroZa.Common;

namespace DorroZa.ApplicationServices.Alarms
{
	public class LinkDownAlarm : Alarm
	{
		private LldpPortId m_portId;
		private string m_portName;

		public LinkDownAlarm( LldpPortId portId, DateTime timestampUtc, IPAddress deviceAddress, string hostname, string location,
			string portName ) : base( timestampUtc, deviceAddress, hostname, location, String.Format( "Link down, port {0}", portName ) )
		{
			// Both port values are required here. The parameterless constructor leaves them unset
			// until DeserializeFrom fills them.
			if( portId == null )
				throw new ArgumentNullException( "portId" );
			if( portName == null )
				throw new ArgumentNullException( "portName" );

			m_portId = portId;
			m_portName = portName;
		}

		public LinkDownAlarm()
		{
		}

		public LldpPortId PortId
		{
			get { return m_portId; }
		}

		public string PortName
		{
			get { return m_portName; }
		}

		/// <summary>
		/// The alarm was cancelled because the link came back up.
		/// </summary>
		public override void Deactivate( DateTime timeUtc )
		{
			Deactivate( timeUtc, String.Format( "Link up (was down), port {0}", m_portName ) );
		}

		/// <summary>
		/// The alarm was deactivated manually.
		/// </summary>
		public override void ManuallyDeactivate( DateTime timeUtc )
		{
			Deactivate( timeUtc, "Link down (deactivated by operator)" );
		}

		public override void SerializeTo( XElement element )
		{
			base.SerializeTo( element );

			element.Add( XmlUtils.ToXElement( "PortId", m_portId ) );
			element.Add( new XElement( "PortName", m_portName ) );
		}

		public override void DeserializeFrom( XElement element )
		{
			base.DeserializeFrom( element );

			XElement portIdElement = element.Element( "PortId" );
			// A missing PortId raises IOException and stops the load, while a missing PortName is
			// tolerated.
			if( portIdElement == null )
				throw new System.IO.IOException( "PortId element of LinkDownAlarm is missing." );

			m_portId = XmlUtils.ParseLldpPortId( portIdElement );

			XElement portNameElement = element.Element( "PortName" );
			// An empty name read from XML makes the automatic closing label end with "port " and
			// no name.
			m_portName = portNameElement == null ? "" : portNameElement.Value;
		}
	}
}
