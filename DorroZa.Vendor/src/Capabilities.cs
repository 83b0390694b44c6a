/*
 * Answers per-feature yes/no questions about a device description. Most checks start from
 * IsVendorDevice, which matches the model against the non-OEM catalogue in Devices or, when the
 * model is empty, the native MAC prefixes. Some checks also accept Talrono (MRD or ADSL family) or
 * Fenbeza (RT family) models, and many also require a known version below 5.0.0. A few checks look
 * only at firmware version, family and model-name patterns.
 */
using System;
using System.Linq;
using VendorBranding;
using DorroZa.Common;

namespace DorroZa.Vendor
{
	/// <summary>
	/// Describes what capabilities of devices are considered to be supported by Velnotix devices.
	/// </summary>
	public class Capabilities : ICapabilities
	{
		/// <summary>
		/// Devices is required because most checks delegate model, family and MAC lookups to it.
		/// </summary>
		public Capabilities(Devices devices)
		{
			if (devices == null)
			{
				throw new ArgumentNullException(nameof(devices));
			}

			m_devices = devices;
		}

		/// <summary>
		/// A non-empty model decides on its own, even when the MAC is native. Only when the model
		/// is missing does the MAC prefix decide, ignoring case; for example, an empty model with a
		/// MAC starting "00:07:7C:" gives true. A null deviceDescription throws
		/// NullReferenceException here.
		/// </summary>
		bool IsVendorDevice(IDeviceDescription deviceDescription)
		{
			return
				!(string.IsNullOrEmpty(deviceDescription.Model))
					? m_devices.IsVendorDevice(deviceDescription.Model)
					: (deviceDescription.MacAddress != null
						&& m_devices.NativeMacPrefixes.Any(nativePrefix => deviceDescription.MacAddress.StartsWith(nativePrefix, StringComparison.OrdinalIgnoreCase)));
		}


		/// <summary>
		/// Returns true when Version.Fullfills reports that the device version meets 4.14.0, except
		/// for RedFox devices with an even port count. For example, RedFox with 5 ports gives 5%2=1
		/// and so true, while 4 ports gives false.
		/// </summary>
		public bool SupportsCpuBandwidthLimitationInFramesPerSecond(IDeviceDescription deviceDescription)
		{
			if (deviceDescription == null)
			{
				throw new ArgumentNullException(nameof(deviceDescription));
			}

			var deviceVersion = Common.Version.Parse(deviceDescription.Version);

			if (!deviceVersion.Fullfills(Common.Version.Parse("4.14.0")))
			{
				return false;
			}

			//  On some devices (RedFox) 4.14 just supports 8 levels where 1 is no limitation.
			//  Devices with uneven number of ports will end up in this 8-level situation
			//  For 4.14 we treat all devices identical as RedFox-5P doesn't support two instances of ether port manipulation  

			if (deviceDescription.Family != null &&
			    deviceDescription.Family.ToLower() == "redfox")
			{
				// Family is lower-cased before the comparison, so "RedFox" and "REDFOX" both reach
				// this port test.
				if (deviceDescription.NumberOfEthernetPorts%2 == 0) // number of ports is even -> will be able to use full bandwidth granuality
				{
					return false;
				}
			}

			return true;
		}

		public bool SupportsBackup(IDeviceDescription deviceDescription)
		{
			if (deviceDescription == null)
			{
				throw new ArgumentNullException(nameof(deviceDescription));
			}

			// Talrono models (MRD or ADSL family per Devices.ModelToFamily) qualify even when
			// IsVendorDevice is false. A null model makes IsTalrono return false.
			return IsVendorDevice(deviceDescription) || m_devices.IsTalrono(deviceDescription.Model);
		}

		/// <summary>
		/// A null version returns false before any parsing. Otherwise the result is true only when
		/// the version meets 4.20.0 but does not meet Common.Version.Version5.
		/// </summary>
		public bool SupportsFrntHorseshoe(IDeviceDescription deviceDescription)
		{
			if (
				deviceDescription.Version == null
			)
			{
				return false;
			}

			var version = Common.Version.Parse(deviceDescription.Version);

			bool isMinVersionToSupportOnTaldeVik = version.Fullfills(Common.Version.Parse("4.20.0"));
			bool is5x = version.Fullfills(Common.Version.Version5);

			return isMinVersionToSupportOnTaldeVik && !is5x;
		}

		/// <summary>
		/// Only the viper family, compared in lower case, can report PoE. A null Family throws at
		/// ToLower.
		/// </summary>
		public bool HasPoE(IDeviceDescription deviceDescription)
		{
			string family = deviceDescription.Family.ToLower();
		
			if (family != "viper")
			{
				return false;
			}

			// The model must contain "-P" followed by digits anywhere in it. For example, a model
			// containing "-P8" or "-p8" matches, but "-PX" does not.
			return s_poeCapableModel.IsMatch(deviceDescription.Model);
		}

		/// <summary>
		/// A simple function which check sfp fiber terminated capability of product, this to
		/// 1. Avoid instaniation of SFP in viewmodels for other vendors Brain
		/// 2. Because we currently do not have SFP ports in wolverine and Falcon.
		/// </summary>
		/// <param name="deviceDescription"></param>
		/// <returns></returns>
		public bool SupportsSfps(IDeviceDescription deviceDescription)
		{
			string family = deviceDescription.Family.ToLower();

			// Wolverine and Falcon return false on this line; Viper goes on to the SFP pattern.
			if (family == "wolverine" || family == "falcon" )
			{
				return false;
			}

			// Every family other than viper stops here, including wolverine and falcon, which
			// already returned above.
			if (deviceDescription.Family.ToLower() != "viper")
			{
				return false;
			}
			
			// Needs "-F", one digit and one or more G's, ignoring case. For example, "-F4G"
			// matches, but "-F4" alone does not.
			return s_modelWithSfpSlots.IsMatch(deviceDescription.Model);
		}

		public bool SupportsSettingHostname(IDeviceDescription deviceDescription)
		{
			// Fenbeza (RT family) models also get hostname and default-gateway settings even
			// though IsVendorDevice rejects them.
			return IsVendorDevice(deviceDescription) || m_devices.IsFenbeza(deviceDescription.Model);
		}

		public bool SupportsSettingLocation(IDeviceDescription deviceDescription)
		{
			return IsVendorDevice(deviceDescription);
		}

		public bool SupportsSettingDefaultGateway(IDeviceDescription deviceDescription)
		{
			return IsVendorDevice(deviceDescription) || m_devices.IsFenbeza(deviceDescription.Model);
		}

		public bool SupportsBasicSetup(IDeviceDescription deviceDescription)
		{
			// Basic setup is the broadest check: vendor, Talrono and Fenbeza models all pass.
			return IsVendorDevice(deviceDescription) || m_devices.IsTalrono(deviceDescription.Model) || m_devices.IsFenbeza(deviceDescription.Model);
		}

		public bool SupportsFirmwareUpgrade(IDeviceDescription deviceDescription)
		{
			return IsVendorDevice(deviceDescription) || m_devices.IsTalrono(deviceDescription.Model);
		}

		public bool SupportsFirmwareUpgradeViaFtp(IDeviceDescription deviceDescription)
		{
			return IsVendorDevice(deviceDescription);
		}

		public bool SupportsFirmwareUpgradeViaHttp(IDeviceDescription deviceDescription)
		{
			return IsVendorDevice(deviceDescription) || m_devices.IsTalrono(deviceDescription.Model);
		}

		public bool SupportsMacFilter(IDeviceDescription deviceDescription)
		{
			// A pattern shared by many checks: a vendor device with a known version below 5.0.0.
			// The null test short-circuits, so Is5x never parses a null version.
			return IsVendorDevice(deviceDescription) && deviceDescription.Version != null && !Is5x(deviceDescription);
		}

		public bool Supports8021X(IDeviceDescription deviceDescription)
		{
			return IsVendorDevice(deviceDescription) && deviceDescription.Version != null && !Is5x(deviceDescription);
		}

		public bool SupportsManagementHardening(IDeviceDescription deviceDescription)
		{
			return IsVendorDevice(deviceDescription);
		}

		public bool SupportsRoutingHardening(IDeviceDescription deviceDescription)
		{
			return IsVendorDevice(deviceDescription) && deviceDescription.Version != null && !Is5x(deviceDescription);
		}

		public bool SupportsSnmpEditing(IDeviceDescription deviceDescription)
		{
			return IsVendorDevice(deviceDescription);
		}

		public bool SupportsFrntEditing(IDeviceDescription deviceDescription)
		{
			return IsVendorDevice(deviceDescription);
		}

		public bool SupportsRstpEditing(IDeviceDescription deviceDescription)
		{
			return IsVendorDevice(deviceDescription) && deviceDescription.Version != null && !Is5x(deviceDescription);
		}

		public bool SupportsVlanEditing(IDeviceDescription deviceDescription)
		{
			return IsVendorDevice(deviceDescription);
		}

		public bool SupportsEthPortEditing(IDeviceDescription deviceDescription)
		{
			return IsVendorDevice(deviceDescription) && deviceDescription.Version != null && !Is5x(deviceDescription);
		}

		public bool SupportsDslPortEditing(IDeviceDescription deviceDescription)
		{
			return IsVendorDevice(deviceDescription) && deviceDescription.Version != null && !Is5x(deviceDescription);
		}

		public bool SupportsCpuBandwidthEditing(IDeviceDescription deviceDescription)
		{
			return IsVendorDevice(deviceDescription) && deviceDescription.Version != null && !Is5x(deviceDescription);
		}

		public bool SupportsGeneralConfigEditing(IDeviceDescription deviceDescription)
		{
			return IsVendorDevice(deviceDescription) && deviceDescription.Version != null && !Is5x(deviceDescription);
		}

		public bool SupportsPasswordEditing(IDeviceDescription deviceDescription)
		{
			return IsVendorDevice(deviceDescription) && deviceDescription.Version != null && !Is5x(deviceDescription);
		}

		public bool SupportsPowerLedBlinking(IDeviceDescription deviceDescription)
		{
			return IsVendorDevice(deviceDescription) && deviceDescription.Version != null && !Is5x(deviceDescription);
		}

		public bool SupportsReboot(IDeviceDescription deviceDescription)
		{
			return IsVendorDevice(deviceDescription) && deviceDescription.Version != null && !Is5x(deviceDescription);
		}

		public bool SupportsFactoryReset(IDeviceDescription deviceDescription)
		{
			return IsVendorDevice(deviceDescription) && deviceDescription.Version != null && !Is5x(deviceDescription);
		}

		public bool SupportsRingCouplingEditing(IDeviceDescription deviceDescription)
		{
			return IsVendorDevice(deviceDescription) && deviceDescription.Version != null && !Is5x(deviceDescription);
		}

		/// <summary>
		/// Compares against the cached s_5xVersion rather than Common.Version.Version5, which
		/// SupportsFrntHorseshoe uses. Callers test Version for null first.
		/// </summary>
		private bool Is5x(IDeviceDescription deviceDescription)
		{
			return Common.Version.Parse(deviceDescription.Version).Fullfills(s_5xVersion);
		}

		/// <summary>
		/// Unanchored, so the pattern may appear anywhere in the model. Compiled once and shared by
		/// all instances.
		/// </summary>
		private static readonly System.Text.RegularExpressions.Regex s_poeCapableModel =
			new System.Text.RegularExpressions.Regex("\\-P[0-9]+",
				System.Text.RegularExpressions.RegexOptions.IgnoreCase |
				System.Text.RegularExpressions.RegexOptions.Compiled |
				System.Text.RegularExpressions.RegexOptions.Singleline);

		// Currently only Viper type supports fiber transmission so we limit this to "-F", also
		// note we can have both -F and -P so an explicit XX-XXP-F4SG scenario (didn not exist)
		// would be feasible.
		private static readonly System.Text.RegularExpressions.Regex s_modelWithSfpSlots =
			new System.Text.RegularExpressions.Regex("\\-F[0-9]G+",
				System.Text.RegularExpressions.RegexOptions.IgnoreCase |
				System.Text.RegularExpressions.RegexOptions.Compiled |
				System.Text.RegularExpressions.RegexOptions.Singleline);

		/// <summary>
		/// The Devices object that constructs this class passes itself in, providing the catalogue,
		/// MAC prefixes and family tests.
		/// </summary>
		private readonly Devices m_devices;
		/// <summary>
		/// Threshold for Is5x, parsed once instead of on every call.
		/// </summary>
		private static readonly Common.Version s_5xVersion = Common.Version.Parse("5.0.0");
	}
}
