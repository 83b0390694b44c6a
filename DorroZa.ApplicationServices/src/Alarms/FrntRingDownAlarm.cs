/*
 * Models an alarm for a FRNT ring going down on a device. It carries the port IDs that may be the
 * ring ports and the names of ports whose links went down. The label is rebuilt from those port
 * names whenever a name is added and on automatic deactivation, so it lists the ports known at
 * that moment. Both lists round-trip through XML: each is written as a wrapper element only when
 * non-empty, and a missing wrapper reads back as an empty list. The parameterless constructor
 * leaves both lists empty until DeserializeFrom fills them.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Xml.Linq;
using DorroZa.Common;

namespace DorroZa.ApplicationServices.Alarms
{
	public class FrntRingDownAlarm : Alarm
	{
		/// <summary>
		/// Initialized here so an alarm built with the parameterless constructor has empty lists
		/// rather than null ones.
		/// </summary>
		private IList<LldpPortId> m_possiblePortIds = new List<LldpPortId>();
		private IList<string> m_relatedLinkDownPortNames = new List<string>();

		public FrntRingDownAlarm( DateTime timestampUtc, IPAddress deviceAddress, string hostname, string location,
			IEnumerable<LldpPortId> possiblePortIds ) : base( timestampUtc, deviceAddress, hostname, location, "FRNT ring down" )
		{
			if( possiblePortIds == null )
				throw new ArgumentNullException( "possiblePortIds" );

			// ToList enumerates the given sequence once into a new list.
			m_possiblePortIds = possiblePortIds.ToList();
		}

		public FrntRingDownAlarm()
		{
		}

		/// <summary>
		/// Related FRNT port IDs which are, or were at the time of alarm generation, FRNT ports. More than one only there's some port 
		/// miscommunication or misconfiguration, and even then usually only one is a valid FRNT port.
		/// </summary>
		public IEnumerable<LldpPortId> PossiblePortIds
		{
			get { return m_possiblePortIds; }
		}

		/// <summary>
		/// The alarm was cancelled because the ring went back up.
		/// </summary>
		public override void Deactivate( DateTime timeUtc )
		{
			// Unlike manual deactivation, the closing label keeps the names of the ports whose
			// links went down.
			Deactivate( timeUtc, MakeLabel( isActive: false ) );
		}

		/// <summary>
		/// The alarm was deactivated manually.
		/// </summary>
		public override void ManuallyDeactivate( DateTime timeUtc )
		{
			Deactivate( timeUtc, "FRNT ring down (deactivated by operator)" );
		}

		private string MakeLabel( bool isActive )
		{
			// This text is built for both branches. "ports" is used only for more than one name,
			// e.g. names 1/1 and 1/2 give "ports down: 1/1, 1/2".
			string linkDownPortNames = String.Format( "{0} down: {1}", m_relatedLinkDownPortNames.Count > 1 ? "ports" : "port", String.Join( ", ", m_relatedLinkDownPortNames ) );
			if( isActive )
			{
				// With no names recorded, the label is the plain constant.
				if( m_relatedLinkDownPortNames.Count > 0 )
					return String.Format( "FRNT ring down ({0})", linkDownPortNames );
				return "FRNT ring down";
			}
			else
			{
				if( m_relatedLinkDownPortNames.Count > 0 )
					return String.Format( "FRNT ring up (was down, {0})", linkDownPortNames );
				return "FRNT ring up (was down)";
			}
		}

		public override void SerializeTo( XElement element )
		{
			base.SerializeTo( element );

			// Omitted when empty. DeserializeFrom turns a missing element into an empty list, so
			// both forms read back the same.
			if( m_possiblePortIds.Any() )
			{
				XElement possiblePortIdsElement = new XElement( "PossiblePortIds" );
				element.Add( possiblePortIdsElement );

				foreach( LldpPortId possiblePortId in m_possiblePortIds )
				{
					possiblePortIdsElement.Add( XmlUtils.ToXElement( "PortId", possiblePortId ) );
				}
			}

			if( m_relatedLinkDownPortNames.Any() )
			{
				XElement linkDownPortsElement = new XElement( "RelatedLinkDownPortNames" );
				element.Add( linkDownPortsElement );

				foreach( string portName in m_relatedLinkDownPortNames )
				{
					linkDownPortsElement.Add( new XElement( "PortName", portName ) );
				}
			}
		}

		public override void DeserializeFrom( XElement element )
		{
			base.DeserializeFrom( element );

			XElement possiblePortIdsElement = element.Element( "PossiblePortIds" );
			// Each PortId child is parsed with XmlUtils.ParseLldpPortId. Children with other names
			// are ignored.
			m_possiblePortIds = possiblePortIdsElement == null ? new List<LldpPortId>() :
				new List<LldpPortId>( possiblePortIdsElement.Elements( "PortId" ).Select( XmlUtils.ParseLldpPortId ) );

			XElement linkDownPortsElement = element.Element( "RelatedLinkDownPortNames" );
			m_relatedLinkDownPortNames = linkDownPortsElement == null ? new List<string>() :
				new List<string>( linkDownPortsElement.Elements( "PortName" ).Select( e => e.Value ) );
		}

		public void UpdateWithLinkDownInformation( string portName )
		{
			m_relatedLinkDownPortNames.Add( portName );
			// The label uses the current IsActive, so a name added after deactivation produces the
			// "ring up" form.
			Label = MakeLabel( IsActive );
		}
	}
}
