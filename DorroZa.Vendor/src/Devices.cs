/*
 * Knows the Velnotix model catalogue. The constructor reads embedded Devices.xml into
 * DeviceDescription records, DevicePortMaps.xml into per-model port coordinates, and device PNG
 * icon names from the assembly's WPF resources, then builds Capabilities over itself. Lookups
 * match a model against each description's primary name and aliases, ignoring case. When no
 * description matches, ModelToFamily falls back to parsing the model prefix, and icon choice falls
 * back to the MAC prefix and the embedded icon names. The family then drives the router/switch,
 * OEM, Talrono and Fenbeza tests, the login defaults and the configuration file format.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.ComponentModel.Design.Serialization;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Text.RegularExpressions;
using System.Windows;
using System.Xml.Linq;
using VendorBranding;
using DorroZa.Common;

namespace DorroZa.Vendor
{
	/// <summary>
	/// Provides information on known Velnotix device models.
	/// </summary>
	public class Devices : IDevices
	{
		/// <summary>
		/// Extracts icon names from resource keys. For example, the key
		/// "resources/devices/viper-x.png" yields "viper-x"; the key must start and end exactly in
		/// this form.
		/// </summary>
		private static readonly Regex s_rxIconName =
			new Regex("^resources\\/devices\\/(?<iconName>.*)\\.png$",
				RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);

		/// <summary>
		/// Matched with StartsWith ignoring case, so any MAC beginning with one of these strings
		/// counts as vendor hardware.
		/// </summary>
		private static readonly string[] s_nativeMacPrefixes =
		{
			"00:07:7c:", "00:11:b4"
		};
		/// <summary>
		/// Unescaped, lower-cased icon names found in the resources; HasNamedIcon lower-cases its
		/// argument before looking it up here.
		/// </summary>
		private readonly HashSet<string> m_internalDeviceIconNames;
		/// <summary>
		/// Captures the part after the leading letters and the first hyphen, up to the next
		/// non-alphanumeric character. For example, "ABC-28P-X" gives "28P".
		/// </summary>
		private static readonly Regex s_rxSubModelRegex =
			new Regex("^[a-z]+\\-(?<submodel>[0-9a-z]+)",
				RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);

		public Devices()
		{
			// Each description's model list is the Model attribute followed by every ModelAlias
			// value. A missing Family, Model or IconName attribute throws at .Value, while a
			// missing IsOem attribute means false. ToArray fixes the catalogue, so later queries
			// never re-read the XML.
			var doc = LoadEmbeddedDocument("Devices.xml");
			m_deviceDescriptions = doc.Root.Elements("Device")
				.Select(e => new DeviceDescription(
						e.Attribute("Family").Value,
						Enumerable.Repeat(e.Attribute("Model").Value, 1).Concat(e.Elements("ModelAlias").Select((XElement e2) => e2.Attribute("Value").Value)),
						e.Attribute("IconName").Value,
						e.Attribute("IsOem") != null && bool.Parse(e.Attribute("IsOem").Value)
					)
				)
				.ToArray();

			DevicePortMaps = new Dictionary<string, IDevicePortMap>(StringComparer.OrdinalIgnoreCase);
			// Maps are keyed by model ignoring case. A repeated model, or a repeated port name
			// within one map, throws ArgumentException. Coordinates are parsed with the invariant
			// culture, so "12.5" reads the same on every locale.
			foreach (var entry in LoadEmbeddedDocument("DevicePortMaps.xml").Root.Elements("DevicePortMap"))
			{
				DevicePortMaps.Add(entry.Attribute("Model").Value, new DevicePortMap(
					entry.Elements("Port").ToDictionary(
						portElement => portElement.Attribute("Name").Value,
						portElement => new Point(double.Parse(portElement.Attribute("X").Value, CultureInfo.InvariantCulture),
							double.Parse(portElement.Attribute("Y").Value, CultureInfo.InvariantCulture)),
						StringComparer.OrdinalIgnoreCase)));
			}

			m_internalDeviceIconNames = GetEmbeddedDeviceIconNames();

			// Passes this, so Capabilities is created only after m_deviceDescriptions is filled.
			Capabilities = new Capabilities(this);
		}

		/// <summary>
		/// Reads one UTF-8 XML file embedded in this assembly. If no resource has that name,
		/// GetManifestResourceStream returns null and the StreamReader constructor throws.
		/// </summary>
		private XDocument LoadEmbeddedDocument(string document)
		{
			// Resource names carry the namespace prefix, so the XML files must be embedded under
			// DorroZa.Vendor.
			using (var inputStream = typeof(Devices).Assembly.GetManifestResourceStream($"DorroZa.Vendor.{document}"))
			using (var reader = new StreamReader(inputStream, System.Text.Encoding.UTF8))
			{
				return XDocument.Load(reader);
			}
		}

		private HashSet<string> GetEmbeddedDeviceIconNames()
		{
			var assembly = GetType().Assembly;
			// The WPF build places Resource items in the "<assembly name>.g.resources" stream,
			// which ResourceReader enumerates here.
			var resourceName = assembly.GetName().Name + ".g.resources";

			using (var stream = assembly.GetManifestResourceStream(resourceName))
			using (var reader = new ResourceReader(stream))
			{
				// Keys outside resources/devices/ or not ending in .png are skipped. Names are
				// URL-unescaped, so "%20" becomes a space, and lower-cased to match HasNamedIcon.
				return new HashSet<string>(
					from entry in reader.Cast<System.Collections.DictionaryEntry>()
					let match = s_rxIconName.Match((string)entry.Key)
					where match.Success
					select Uri.UnescapeDataString(match.Groups["iconName"].Value).ToLowerInvariant()
				);
			}
		}

		/// <summary>
		/// Each read builds a new array, so a caller that changes it affects no one else.
		/// </summary>
		public static string[] TaldeVikFamilies => new[]
		{
			Viper,
			RedFox,
			Wolverine,
			Lynx,
			Falcon,
			QemuVirtual,
		};

		public static string[] OemFamilies => new[]
		{
			MRD,
			RT
		};

		public static string[] Families => TaldeVikFamilies.Concat(OemFamilies).ToArray();
		public string HostDeviceIconName => "laptop";
		public string UnknownDeviceIconName => "Generic";

		/// <summary>
		/// Resolution order: the icon of a catalogue entry listing the model; then, for a MAC with
		/// a native prefix, an embedded icon named after the model, then after the family, then
		/// "Velnotix"; otherwise UnknownDeviceIconName.
		/// </summary>
		public string DeviceIconName(string model, string family, string mac)
		{
			// SingleOrDefault throws InvalidOperationException if two descriptions list the same
			// model name.
			string result = m_deviceDescriptions.Where(dd => dd.ModelNames.Any(m => string.Equals(model, m, StringComparison.OrdinalIgnoreCase))).Select(dd => dd.IconName).SingleOrDefault();
			if (result != null)
				return result;

			if (IsVendorDeviceMac(mac))
			{
				if (HasNamedIcon(model))
					return model;
				if (HasNamedIcon(family))
					return family;
				return "Velnotix";
			}

			return UnknownDeviceIconName;
		}

		private bool IsVendorDeviceMac(string mac)
		{
			return
				mac != null
				&& s_nativeMacPrefixes.Any(nativePrefix => mac.StartsWith(nativePrefix, StringComparison.OrdinalIgnoreCase));
		}

		private bool HasNamedIcon(string name)
		{
			return name != null && m_internalDeviceIconNames.Contains(name.ToLowerInvariant());
		}

		public bool IsOem(string model)
		{
			// The cast to bool? makes an unknown model yield null rather than false, so the
			// fallback can test whether its family is MRD or RT.
			var isOem = m_deviceDescriptions.Where(d => d.ModelNames.Any(m => string.Equals(model, m, StringComparison.OrdinalIgnoreCase))).Select(d => (bool?) d.IsOem).SingleOrDefault();
			return isOem ?? OemFamilies.Contains(ModelToFamily(model));
		}

		/// <summary>
		/// Prefers the catalogue family. Otherwise the upper-cased text before the first hyphen
		/// selects the family; for example, "rfr-x" gives RedFox and "viper" gives Viper. A null
		/// model throws at Split.
		/// </summary>
		public string ModelToFamily(string model)
		{
			string result = m_deviceDescriptions.Where(d => d.ModelNames.Any(m => string.Equals(model, m, StringComparison.OrdinalIgnoreCase))).Select(d => d.Family).SingleOrDefault();
			if (result != null)
				return result;

			var e = model.Split('-');
			if (e.Length >= 1)
			{
				switch (e[0].ToUpper())
				{
					case "RFI":
					case "RFIR":
					case "RFR":
						return RedFox;
					case "DDW":
						return Wolverine;
					case "FDV":
						return Falcon;
					case "V":
					case "VIPER":
						return Viper;
					case MRD:
						return MRD;
					case ADSL:
						return ADSL;
				}
			}

			// Any other prefix starting with L is treated as Lynx; everything else falls through
			// to an empty string.
			if (e[0].ToUpper().StartsWith("L"))
			{
				// LRX-7xy-1
				return Lynx;
			}

			return "";
		}

		public string[] SupportedFamilyStrings => Families;

		public IEnumerable<string> NativeMacPrefixes => s_nativeMacPrefixes;

		public IEnumerable<DeviceDescription> DeviceDescriptions => m_deviceDescriptions;
		public ICapabilities Capabilities { get; }
		public IDictionary<string, IDevicePortMap> DevicePortMaps { get; }

	private readonly DeviceDescription[] m_deviceDescriptions;

		public bool IsRouterSwitch(string model)
		{
			string family = ModelToFamily(model);

			// These families never count as router/switches.
			if (family == ADSL || family == MRD || family == RT) return false;

			if (family == Lynx)
			{
				// For Lynx, the second character of the model decides; for example, "L2..." gives
				// true.
				return model.Length >= 2 && model[1] == '2';
			}

			// RedFox goes in special
			var rxMatch = s_rxSubModelRegex.Match(model);
			if (!rxMatch.Success)
			{
				return false;
			}

			// RedFox submodels ending in "P" count; EndsWith is case-sensitive here.
			if (family == RedFox && rxMatch.Groups["submodel"].Value.EndsWith("P"))
			{
				return true;
			}

			// Otherwise the submodel must start with "2". For example, "ABC-28X" gives true and
			// "ABC-8X" gives false.
			return rxMatch.Groups["submodel"].Value.StartsWith("2");
		}

		public bool IsVendorDevice(string model)
		{
			// Only catalogue entries count, and OEM-flagged ones are excluded. An unknown or null
			// model gives false.
			var description = m_deviceDescriptions.SingleOrDefault(d => d.ModelNames.Any(m => string.Equals(model, m, StringComparison.OrdinalIgnoreCase)));
			return description != null && !description.IsOem;
		}

		public bool IsFenbeza(string model)
		{
			// The null guard matters because ModelToFamily would reach Split with a null model
			// when the catalogue has no match.
			return model != null && ModelToFamily(model) == RT;
		}

		public bool IsTalrono(string model)
		{
			if (model == null)
			{
				return false;
			}

			string family = ModelToFamily(model);

			return family == MRD || family == ADSL;
		}

		public string AdminUsername(string model)
		{
			if (IsFenbeza(model))
			{
				return "CLI";
			}
			else
			{
				return "admin";
			}
		}

		public string AdminPassword(string model, Common.Version version)
		{
			// Only non-OEM catalogue models whose version meets Common.Version.Version5 get the
			// first password. A null version, older firmware or any other model gets the second.
			if (IsVendorDevice(model) && version?.Fullfills(Common.Version.Version5) == true)
			{
				return "admin";
			}
			else
			{
				return "velnotix";
			}
		}

		/// <summary>
		/// A single instance per format, so ConfigFileFormats and GetConfigFileFormat return the
		/// same objects.
		/// </summary>
		readonly IConfigurationFileFormat m_taldevikConfigFileFormat = new ConfigurationFileFormat("cfg", true);
		readonly IConfigurationFileFormat m_talronoConfigFileFormat = new ConfigurationFileFormat("ccd", false);

		public IEnumerable<IConfigurationFileFormat> ConfigFileFormats
		{
			get
			{
				yield return m_taldevikConfigFileFormat;
				yield return m_talronoConfigFileFormat;
			}
		}

		/// <summary>
		/// Vendor models take precedence over Talrono models. Models matching neither get null,
		/// which callers must handle.
		/// </summary>
		public IConfigurationFileFormat GetConfigFileFormat(string model)
		{
			if (IsVendorDevice(model))
			{
				return m_taldevikConfigFileFormat;
			}
			else if (IsTalrono(model))
			{
				return m_talronoConfigFileFormat;
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Family names returned by ModelToFamily and compared by the family tests. MRD and ADSL
		/// also serve as switch case labels, so they must stay constants.
		/// </summary>
		private const string ADSL = "ADSL";
		private const string Viper = "Viper";
		private const string RedFox = "RedFox";
		private const string Wolverine = "Wolverine";
		private const string Falcon = "Falcon";
		private const string Lynx = "Lynx";
		private const string MRD = "MRD";
		private const string RT = "RT";
		private const string QemuVirtual = "Virtual (QEMU)";
	}
}
