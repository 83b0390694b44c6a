/*
 * Defines the XML layout of saved project template files. A versioned ProjectContainer wraps
 * either a plain ProjectTemplate or an EncryptedProjectTemplate, and the template holds devices,
 * connections between device ports, the DorroZa connection and layout data. System.Version,
 * DorroZa.Common.Version and IPAddress are kept out of the XML with XmlIgnore and stored as string
 * attributes through paired AsString properties. IoService and PasswordProtectionService build
 * their serializers with Static.SerializableTypes as the extra known types.
 */
using System;
using System.Net;
using System.Xml.Serialization;
using DorroZa.Common;

namespace DorroZa.DataAccess.ProjectTemplates.Dto
{
	public static class Static
	{
		/// <summary>
		/// Every serializer created in IoService and PasswordProtectionService receives this list,
		/// so a type added to the file layout must also be listed here.
		/// </summary>
		public static Type[] SerializableTypes { get; } = { typeof(ProjectContainer), typeof(ProjectTemplate), typeof(EncryptedProjectTemplate), typeof(Connection), typeof(Device), typeof(DorroZaConnection), typeof(DeviceDescription) };
	}


	//legacy objects, do not change or remove any of these, we need it for backwards compatibility
	[Serializable]
	public class ProjectContainer
	{

		[XmlIgnore]
		public System.Version Version { get; set; }

		/// <summary>
		/// Stores the ignored Version as an attribute such as Version="1.0". Null maps to null in
		/// both directions, and a malformed string makes Version.Parse throw during
		/// deserialization.
		/// </summary>
		[XmlAttribute("Version")]
		public string VersionAsString
		{
			get { return Version?.ToString(); }
			set { Version = value == null ? null : System.Version.Parse(value); }
		}

		/// <summary>
		/// IoService.Save fills exactly one of ProjectTemplate and EncryptedProjectTemplate,
		/// depending on whether a password was given.
		/// </summary>
		[XmlElement]
		public ProjectTemplate ProjectTemplate { get; set; }

		[XmlElement]
		public EncryptedProjectTemplate EncryptedProjectTemplate { get; set; }
	}

	[Serializable]
	public class ProjectTemplate
	{
		/// <summary>
		/// These properties carry no Xml attributes, so each is written as a child element, and
		/// byte arrays are written as base64 text.
		/// </summary>
		public Device[] Devices { get; set; }
		public Connection[] Connections { get; set; }
		public DorroZaConnection DorroZaConnection { get; set; }
		public Point DorroZaPosition { get; set; }
		public byte[] Screenshot { get; set; }
		public string[] ReservedAddresses { get; set; }
	}

	[Serializable]
	public class EncryptedProjectTemplate
	{
		[XmlAttribute]
		public string Salt { get; set; }

		[XmlElement]
		public string CipherText { get; set; }
	}

	[Serializable]
	public class Point
	{
		[XmlAttribute]
		public int X { get; set; }

		[XmlAttribute]
		public int Y { get; set; }
	}

	[Serializable]
	public class Device
	{
		/// <summary>
		/// Connections and DorroZaConnection refer to a device by this Id rather than by object
		/// reference.
		/// </summary>
		[XmlAttribute]
		public int Id { get; set; }

		[XmlIgnore]
		public DorroZa.Common.Version OsVersion { get; set; }

		/// <summary>
		/// The attribute name TaldeVikVersion differs from the property name and must stay as is to
		/// match saved files.
		/// </summary>
		[XmlAttribute("TaldeVikVersion")]
		public string OsVersionAsString
		{
			get { return OsVersion?.ToString(); }
			set { OsVersion = value == null ? null : DorroZa.Common.Version.Parse(value); }
		}

		[XmlElement]
		public byte[] ConfigurationFile { get; set; }

		[XmlElement]
		public DeviceDescription Description { get; set; }

		[XmlElement]
		public Point Position { get; set; }

		/// <summary>
		/// Kept out of the XML and stored through IPAddressAsString as dotted text. IPAddress.Parse
		/// throws on an unparsable value.
		/// </summary>
		[XmlIgnore]
		public IPAddress IPAddress { get; set; }

		[XmlAttribute("IPAddress")]
		public string IPAddressAsString
		{
			get { return IPAddress?.ToString(); }
			set { IPAddress = value == null ? null : IPAddress.Parse(value); }
		}
	}

	[Serializable]
	public class DeviceDescription
	{
		[XmlAttribute]
		public string Model { get; set; }

		[XmlAttribute]
		public string Family { get; set; }

		[XmlAttribute]
		public string Location { get; set; }

		[XmlAttribute]
		public string Hostname { get; set; }
	}

	[Serializable]
	public class Connection
	{
		[XmlAttribute]
		public int SourceDeviceId { get; set; }

		[XmlAttribute]
		public string SourcePort { get; set; }

		[XmlAttribute]
		public int TargetDeviceId { get; set; }

		[XmlAttribute]
		public string TargetPort { get; set; }
	}

	[Serializable]
	public class DorroZaConnection
	{
		[XmlAttribute]
		public int DeviceId { get; set; }

		/// <summary>
		/// Unlike DeviceId, Port has no XmlAttribute, so it is written as a child element.
		/// </summary>
		public string Port { get; set; }
	}
}
