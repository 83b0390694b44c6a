/*
 * Persists application settings as XML in a Current.settings file under the local application data
 * folder, in a vendor-named and product-named subfolder. Save copies values from an IAppSettings
 * into the flat CurrentSettings shape and serializes it. Load reads the file back into
 * CurrentSettings and copies the fields onto the IAppSettings, rebuilding nested values such as
 * main window geometry, IP addresses and default project settings. A missing file means
 * CurrentSettings constructor defaults are used. If loading throws, the error is logged, the file
 * is deleted and loading runs once more; an exception from that second attempt propagates to the
 * caller.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Windows;
using System.Xml.Linq;
using System.Xml.Serialization;
using log4net;
using VendorBranding;
using DorroZa.Common;
using XmlSerializer = System.Xml.Serialization.XmlSerializer;

namespace DorroZa.DataAccess.Settings
{
	public class AppSettingsService : IAppSettingsService
	{
		/// <summary>
		/// Every file and directory operation in Save and Load goes through this service; System.IO
		/// is used directly only to build paths and to read the embedded resource.
		/// </summary>
		private readonly IFileSystemService m_fileSystemService;
		/// <summary>
		/// Supplies the vendor and product names that become folder names for the settings,
		/// projects and templates.
		/// </summary>
		private readonly IVendor m_vendor;
		private readonly ILog m_log;

		/// <summary>
		/// Window setting with a Key attribute, so the keyed window collection can be stored as an
		/// array and rebuilt by key in LoadInternal.
		/// </summary>
		[Serializable]
		public class KeyedWindowSetting : WindowSetting
		{
			public KeyedWindowSetting()
			{ }

			/// <summary>
			/// Copies the four serialized values; IsHandledOnce is not copied, and it is not
			/// written to XML either.
			/// </summary>
			public KeyedWindowSetting(WindowSetting values)
			{
				Location = values.Location;
				Size = values.Size;
				IsMaximized = values.IsMaximized;
				IsDetached = values.IsDetached;
			}

			[XmlAttribute("Key")] public string Key { get; set; }
		}

		/// <summary>
		/// Flat XML form of the settings file. The XmlElement names define the file format:
		/// renaming a property keeps the format, but changing an element name means existing files
		/// no longer supply that value, and it falls back to the constructor default.
		/// </summary>
		[Serializable]
		public class CurrentSettings
		{
			/// <summary>
			/// These defaults apply both when there is no file and to any element missing from an
			/// existing file, because XmlSerializer constructs the object first and then overwrites
			/// only the elements it finds.
			/// </summary>
			public CurrentSettings()
			{
				TftpFolderPath = @"C:\TFTP";
				SnmpReadCommunity = "public";
				ExternalEditor = "wordpad.exe";
				LayoutAlgorithmType = "ISOM";
				DeviceRenderingMode = "HighQuality";
				SshClientPath = "";
				SshClientParams = "";
				SnmpTrapItemRetainCount = 2000;
				AutoUpdateSNMP = true;
				// The default start time is the moment of construction, so it changes on every
				// load that has no stored value.
				ScheduledBackupStartTime = DateTime.Now;
				ScheduledBackupInterval = 30;
				ScheduledBackupEnabled = false;
				FirmwareUpgradeRetryCount = FirmwareUpgradeSettings.DefaultRetryCount;
				FirmwareUpgradeNetworkStabilizationTime = FirmwareUpgradeSettings.DefaultNetworkStabilizationTime;
				ExternalDiffviewer = "";
				ShowHostnameAndLocation = false;
				SnmpAutoRefreshInterval = 0;
				AlarmMonitoringSettings = new AlarmMonitoringSettings();
				ColumnSizes = new SerializableDictionary<string, int[]>();
				SshClientType = SshClientType.Unconfigured;
				AutoDiscoverUnits = false;
				AuthenticatedForSimulation = false;
				IsSyslogServerEnabled = false;
				SyslogLineRetainCount = 2000;
			}

			[XmlElement("SnmpAutoRefreshInterval")]
			public decimal SnmpAutoRefreshInterval { get; set; }

			[XmlElement("AutoUpdateSNMP")]
			public bool AutoUpdateSNMP { get; set; }

			[XmlElement("ScheduledBackupStartTime")]
			public DateTime ScheduledBackupStartTime { get; set; }

			[XmlElement("ScheduledBackupInterval")]
			public int ScheduledBackupInterval { get; set; }

			[XmlElement("ScheduledBackupEnabled")]
			public bool ScheduledBackupEnabled { get; set; }

			/// <summary>
			/// The property name and the element name differ; this element maps to
			/// AppSettings.FirmwareFolderPath in both Save and LoadInternal.
			/// </summary>
			[XmlElement("FirmwareFolderPath")]
			public string TftpFolderPath { get; set; }

			[XmlElement("SnmpReadCommunity")]
			public string SnmpReadCommunity { get; set; }

			[XmlElement("ExternalEditor")]
			public string ExternalEditor { get; set; }

			[XmlElement("LayoutAlgorithmType")]
			public string LayoutAlgorithmType { get; set; }

			[XmlElement("DeviceRenderingMode")]
			public string DeviceRenderingMode { get; set; }

			[XmlElement("SshClientPath")]
			public string SshClientPath { get; set; }

			[XmlElement("SshClientParams")]
			public string SshClientParams { get; set; }

			[XmlElement("SnmpTrapItemRetainCount")]
			public int SnmpTrapItemRetainCount { get; set; }

			[XmlElement("PanOnNodeListClick")]
			public bool PanOnNodeListClick { get; set; }

			[XmlElement("AutoScroll")]
			public bool AutoScroll { get; set; }

			/// <summary>
			/// Nullable, so an unset window position or size stays null; LoadInternal builds a
			/// Location only when both X and Y are present, and a Size only when both width and
			/// height are.
			/// </summary>
			[XmlElement("MainWindowXLocation")]
			public int? MainWindowXLocation { get; set; }

			[XmlElement("MainWindowYLocation")]
			public int? MainWindowYLocation { get; set; }

			[XmlElement("MainWindowWidth")]
			public int? MainWindowWidth { get; set; }

			[XmlElement("MainWindowHeight")]
			public int? MainWindowHeight { get; set; }

			[XmlElement("MainWindowIsMaximized")]
			public bool? MainWindowIsMaximized { get; set; }

			[XmlElement("LastIcmpScanRangeStart")]
			public string LastIcmpScanRangeStart { get; set; }

			[XmlElement("LastIcmpScanRangeEnd")]
			public string LastIcmpScanRangeEnd { get; set; }

			[XmlElement("LastBaseIPAddress")]
			public string LastBaseIPAddress { get; set; }

			/// <summary>
			/// With XmlElement on an array, each entry is written as a separate sibling
			/// RecentProjects element, with no wrapping element.
			/// </summary>
			[XmlElement("RecentProjects")]
			public string[] RecentProjects { get; set; }

			[XmlElement("ExternalDiffviewer")]
			public string ExternalDiffviewer { get; set; }

			/// <summary>
			/// Written as a WindowSettings element that wraps WindowSetting items; Save passes only
			/// entries whose values are all set.
			/// </summary>
			[XmlArray("WindowSettings")]
			[XmlArrayItem("WindowSetting", IsNullable = false)]
			public KeyedWindowSetting[] WindowSettings { get; set; }

			[XmlElement("FirmwareUpgradeRetryCount")]
			public int FirmwareUpgradeRetryCount { get; set; }

			/// <summary>
			/// XmlSerializer writes no content for a TimeSpan, so this value goes through the
			/// string property below.
			/// </summary>
			[XmlIgnore]
			public TimeSpan FirmwareUpgradeNetworkStabilizationTime { get; set; }

			/// <summary>
			/// Round-trips through TimeSpan.ToString and TimeSpan.Parse; for example, 90 seconds is
			/// written as 00:01:30 and parsed back. An unparseable string throws during
			/// deserialization, which sends Load into its delete-and-retry path. When the element
			/// is absent, the setter is not called and the constructor default stays.
			/// </summary>
			[XmlElement("FirmwareUpgradeNetworkStabilizationTimeAsString")]
			public string FirmwareUpgradeNetworkStabilizationTimeAsString
			{
				get { return FirmwareUpgradeNetworkStabilizationTime.ToString(); }
				set { FirmwareUpgradeNetworkStabilizationTime = TimeSpan.Parse(value); }
			}

			[XmlElement("VlanPortProjectionMode")]
			public string VlanPortProjectionMode { get; set; }

			[XmlElement("ShowHostnameAndLocation")]
			public bool ShowHostnameAndLocation { get; set; }

			[XmlElement("AlarmMonitoringEnabled")]
			public bool? AlarmMonitoringEnabled { get; set; }

			/// <summary>
			/// XmlSerializer finds this method by its name pattern; returning false leaves the
			/// element out of the file entirely instead of writing a nil element.
			/// </summary>
			public bool ShouldSerializeAlarmMonitoringEnabled()
			{
				return AlarmMonitoringEnabled.HasValue;
			}

			[XmlElement("ShouldCombineLinkAndFrntDownAlarms")]
			public bool? ShouldCombineLinkAndFrntDownAlarms { get; set; }

			/// <summary>
			/// Same convention: a null value is omitted from the file.
			/// </summary>
			public bool ShouldSerializeShouldCombineLinkAndFrntDownAlarms()
			{
				return ShouldCombineLinkAndFrntDownAlarms.HasValue;
			}

			[XmlElement("AlarmMonitoring")]
			public AlarmMonitoringSettings AlarmMonitoringSettings { get; set; }

			[XmlElement("MainVerticalSplitterPosition")]
			public int? MainVerticalSplitterPosition { get; set; }

			[XmlElement("MainHorizontalSplitterPosition")]
			public int? MainHorizontalSplitterPosition { get; set; }

			/// <summary>
			/// LoadInternal hands this instance straight to AppSettings.ColumnSizes, while Save
			/// builds a new SerializableDictionary from the current dictionary.
			/// </summary>
			[XmlElement("ColumnSizes")]
			public SerializableDictionary<string, int[]> ColumnSizes { get; set; }

			/// <summary>
			/// Unconfigured, the constructor default, makes LoadInternal derive the client type
			/// from SshClientPath.
			/// </summary>
			[XmlElement("SshClientType")]
			public SshClientType SshClientType { get; set; }

			[XmlElement("AutoDiscoverUnits")]
			public bool AutoDiscoverUnits { get; set; }

			[XmlElement("AuthenticatedForSimulation")]
			public bool AuthenticatedForSimulation { get; set; }

			[XmlElement("IsSyslogServerEnabled")]
			public bool IsSyslogServerEnabled { get; set; }

			[XmlElement("SyslogLineRetainCount")]
			public int SyslogLineRetainCount { get; set; }

			[XmlElement("ShowUserInterfaceForAdvancedUsers")]
			public bool ShowUserInterfaceForAdvancedUsers { get; set; }
		}

		/// <summary>
		/// Null dependencies are rejected here so that Save and Load can use them without checks.
		/// </summary>
		public AppSettingsService(IFileSystemService fileSystemService, IVendor vendor, ILog log)
		{
			if (fileSystemService == null) throw new ArgumentNullException("fileSystemService");
			if (vendor == null) throw new ArgumentNullException("vendor");
			if (log == null) throw new ArgumentNullException("log");

			m_fileSystemService = fileSystemService;
			m_vendor = vendor;
			m_log = log;
		}

		/// <summary>
		/// Writes the snapshot through the file-system service. The extra window-setting types are
		/// given to this serializer, while the reading serializer in LoadInternal is built with the
		/// root type only. This method does not create the settings directory; LoadInternal does.
		/// </summary>
		private void SaveInternal(CurrentSettings s)
		{
			using (TextWriter tw = m_fileSystemService.NewStreamWriter(SettingsFilePath))
			{
				XmlSerializer xs = new XmlSerializer(typeof (CurrentSettings), new[] { typeof(KeyedWindowSetting), typeof(WindowSetting) });
				xs.Serialize(tw, s);
			}
		}

		/// <summary>
		/// Builds a new CurrentSettings from appSettings and its DefaultProjectSettings, then
		/// writes it. The nested objects (MainWindowSetting, DefaultProjectSettings with its
		/// backup, firmware and syslog parts, WindowSettings) are dereferenced without checks.
		/// Fields not assigned here keep their constructor defaults, so AlarmMonitoringEnabled and
		/// ShouldCombineLinkAndFrntDownAlarms stay null and are omitted from the file.
		/// </summary>
		public void Save(IAppSettings appSettings)
		{
			CurrentSettings settings = new CurrentSettings
			{
				TftpFolderPath = appSettings.FirmwareFolderPath,
				ExternalEditor = appSettings.ExternalEditor,
				LayoutAlgorithmType = appSettings.LayoutAlgorithmType,
				DeviceRenderingMode = appSettings.DeviceRenderingMode,
				SshClientPath = appSettings.SshClientPath,
				SshClientParams = appSettings.SshClientParams,
				SnmpTrapItemRetainCount = appSettings.SnmpTrapItemRetainCount,
				PanOnNodeListClick = appSettings.PanOnNodeListClick,
				AutoScroll = appSettings.AutoScroll,
				SnmpReadCommunity = appSettings.DefaultProjectSettings.SnmpReadCommunity,
				AutoUpdateSNMP = appSettings.DefaultProjectSettings.AutoUpdateSNMP,
				FirmwareUpgradeRetryCount = appSettings.DefaultProjectSettings.FirmwareUpgradeSettings.RetryCount,
				FirmwareUpgradeNetworkStabilizationTime = appSettings.DefaultProjectSettings.FirmwareUpgradeSettings.NetworkStabilizationTime
			};
			// The null-conditional keeps an unset Location or Size as null. Otherwise the int cast
			// truncates the double toward zero; for example, X = 120.7 is stored as 120.
			settings.MainWindowXLocation = (int?)appSettings.MainWindowSetting.Location?.X;
			settings.MainWindowYLocation = (int?)appSettings.MainWindowSetting.Location?.Y;
			settings.MainWindowWidth = (int?)appSettings.MainWindowSetting.Size?.Width;
			settings.MainWindowHeight = (int?)appSettings.MainWindowSetting.Size?.Height;
			settings.MainWindowIsMaximized = appSettings.MainWindowSetting.IsMaximized;
			settings.ScheduledBackupEnabled = appSettings.DefaultProjectSettings.BackupSchedule.Enabled;
			settings.ScheduledBackupStartTime = appSettings.DefaultProjectSettings.BackupSchedule.StartTime;
			// Only the whole days of the period are kept: a 36-hour period is stored as 1 and
			// reloaded as exactly one day.
			settings.ScheduledBackupInterval = appSettings.DefaultProjectSettings.BackupSchedule.Periodicity.Days;
			// Addresses are stored as text and parsed again in LoadInternal. A null address stays
			// null, and XmlSerializer omits that element.
			settings.LastIcmpScanRangeStart = appSettings.LastIcmpScanRangeStart?.ToString();
			settings.LastIcmpScanRangeEnd = appSettings.LastIcmpScanRangeEnd?.ToString();
			settings.LastBaseIPAddress = appSettings.LastBaseIPAddress?.ToString();
			settings.RecentProjects = appSettings.RecentProjects?.ToArray();
			// Only settings with Location, Size and IsMaximized all set are saved.
			settings.WindowSettings = appSettings.WindowSettings
                .Where(kvp => kvp.Value.HasAllValues)
                .Select(kvp => new KeyedWindowSetting(kvp.Value) {Key = kvp.Key}).ToArray();
			settings.ExternalDiffviewer = appSettings.ExternalDiffviewer;
			settings.VlanPortProjectionMode = appSettings.VlanPortProjectionMode;
			settings.AlarmMonitoringSettings = appSettings.DefaultProjectSettings.AlarmMonitoring;
			settings.ShowHostnameAndLocation = appSettings.DefaultProjectSettings.ShowHostnameAndLocation;
			settings.SnmpAutoRefreshInterval = appSettings.DefaultProjectSettings.SnmpAutoRefreshInterval;
			settings.MainHorizontalSplitterPosition = appSettings.MainHorizontalSplitterPosition;
			settings.MainVerticalSplitterPosition = appSettings.MainVerticalSplitterPosition;
			// Wrapped in a SerializableDictionary because XmlSerializer cannot serialize an
			// IDictionary.
			settings.ColumnSizes = new SerializableDictionary<string, int[]>(appSettings.ColumnSizes);
			settings.SshClientType = appSettings.SshClientType;
			settings.AutoDiscoverUnits = appSettings.DefaultProjectSettings.AutoDiscoverUnits;
			settings.AuthenticatedForSimulation = appSettings.AuthenticatedForSimulation;
			settings.IsSyslogServerEnabled = appSettings.DefaultProjectSettings.SyslogSettings.IsEnabled;
			settings.SyslogLineRetainCount = appSettings.DefaultProjectSettings.SyslogSettings.LineRetainCount;
			settings.ShowUserInterfaceForAdvancedUsers = appSettings.ShowUserInterfaceForAdvancedUsers;

			SaveInternal(settings);
		}

		/// <summary>
		/// Errors from the first attempt are caught; the retry runs after the file is deleted, so
		/// it sees no file and uses only the constructor defaults. A failure that does not come
		/// from the file, such as creating a folder or reading the embedded resource, happens again
		/// on the retry and is not caught there.
		/// </summary>
		public void Load(IAppSettings appSettings)
		{
			try
			{
				LoadInternal(appSettings);
			}
			catch (Exception e)
			{
				m_log.Error("App settings file seems to be corrupt. Will go back to defaults.", e);
				m_fileSystemService.DeleteFile(SettingsFilePath);
				LoadInternal(appSettings);
			}
		}

		/// <summary>
		/// The settings live under LocalApplicationData, while projects and templates go under the
		/// Personal (documents) folder set in LoadInternal.
		/// </summary>
		private string SettingsDirPath => Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), m_vendor.VendorName, m_vendor.ProductName);
		private string SettingsFilePath => Path.Combine(SettingsDirPath, "Current.settings");

		/// <summary>
		/// Sets the project archive and template folder paths and creates them if needed. It then
		/// ensures the settings folder exists, reads the file if it is present, and copies each
		/// value onto appSettings. Several values are assigned only under conditions, and otherwise
		/// keep whatever appSettings already held.
		/// </summary>
		private void LoadInternal(IAppSettings appSettings)
		{
			appSettings.DefaultProjectArchiveFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), m_vendor.VendorName, m_vendor.ProductName, "Projects");
			if (!m_fileSystemService.DirectoryExists(appSettings.DefaultProjectArchiveFolder)) m_fileSystemService.CreateDirectory(appSettings.DefaultProjectArchiveFolder);
			appSettings.DefaultProjectTemplateFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), m_vendor.VendorName, m_vendor.ProductName, "Project Templates");
			if (!m_fileSystemService.DirectoryExists(appSettings.DefaultProjectTemplateFolder)) m_fileSystemService.CreateDirectory(appSettings.DefaultProjectTemplateFolder);

			if (!m_fileSystemService.DirectoryExists(SettingsDirPath)) m_fileSystemService.CreateDirectory(SettingsDirPath);

			// Starting from defaults makes a missing file behave like a file holding only default
			// values.
			CurrentSettings settings = new CurrentSettings();

			if (m_fileSystemService.FileExists(SettingsFilePath))
			{
                using (TextReader tr = m_fileSystemService.NewStreamReader(SettingsFilePath))
				{
					XmlSerializer xs = new XmlSerializer(typeof(CurrentSettings));
					settings = (CurrentSettings)xs.Deserialize(tr);
				}
			}

			appSettings.FirmwareFolderPath = settings.TftpFolderPath;
			appSettings.ExternalEditor = settings.ExternalEditor;
			appSettings.LayoutAlgorithmType = settings.LayoutAlgorithmType;
			appSettings.DeviceRenderingMode = settings.DeviceRenderingMode;
			appSettings.SshClientPath = settings.SshClientPath;
			appSettings.SshClientParams = settings.SshClientParams;
			appSettings.SnmpTrapItemRetainCount = settings.SnmpTrapItemRetainCount;
			appSettings.PanOnNodeListClick = settings.PanOnNodeListClick;
			appSettings.AutoScroll = settings.AutoScroll;
			appSettings.ExternalDiffviewer = settings.ExternalDiffviewer;
			appSettings.VlanPortProjectionMode = settings.VlanPortProjectionMode;
			appSettings.MainVerticalSplitterPosition = settings.MainVerticalSplitterPosition;
			appSettings.MainHorizontalSplitterPosition = settings.MainHorizontalSplitterPosition;
			appSettings.ColumnSizes = settings.ColumnSizes;
			appSettings.AuthenticatedForSimulation = settings.AuthenticatedForSimulation;
			appSettings.ShowUserInterfaceForAdvancedUsers = settings.ShowUserInterfaceForAdvancedUsers;

            // An Unconfigured type is never passed on. A null or empty path selects Putty, and any
            // other path selects Custom; for example, "C:\tools\ssh.exe" gives Custom.
            if (settings.SshClientType == SshClientType.Unconfigured)
			{
				appSettings.SshClientType = String.IsNullOrEmpty(settings.SshClientPath)
					? SshClientType.Putty
					: SshClientType.Custom;
			}
			else appSettings.SshClientType = settings.SshClientType;

			// One coordinate without the other yields a null Location; the same holds for width
			// and height below.
			if (settings.MainWindowXLocation != null && settings.MainWindowYLocation != null)
			{
				appSettings.MainWindowSetting.Location = new Point(settings.MainWindowXLocation.Value, settings.MainWindowYLocation.Value);
			}
			else
			{
				appSettings.MainWindowSetting.Location = null;
			}

			if (settings.MainWindowWidth != null && settings.MainWindowHeight != null)
			{
				appSettings.MainWindowSetting.Size = new Size(settings.MainWindowWidth.Value, settings.MainWindowHeight.Value);
			}
			else
			{
				appSettings.MainWindowSetting.Size = null;
			}

			if (settings.MainWindowIsMaximized != null)
			{
				appSettings.MainWindowSetting.IsMaximized = settings.MainWindowIsMaximized.Value;
			}
			else
			{
				appSettings.MainWindowSetting.IsMaximized = null;
			}

            // Entries are merged into the existing collection by key through its indexer, so keys
            // already in memory but absent from the file remain.
            if (settings.WindowSettings != null && settings.WindowSettings.Length > 0)
			{
				foreach (KeyedWindowSetting item in settings.WindowSettings)
				{
					appSettings.WindowSettings[item.Key] = item;
				}
			}

			// Both ends must be present and parse. If either fails, neither is assigned, so the
			// range is never half-updated; && also skips parsing the end once the start fails.
			if (settings.LastIcmpScanRangeStart != null && settings.LastIcmpScanRangeEnd != null)
			{
				IPAddress lastIcmpScanRangeStart = null;
				IPAddress lastIcmpScanRangeEnd = null;

				bool parsedOk = IPAddress.TryParse(settings.LastIcmpScanRangeStart, out lastIcmpScanRangeStart) && IPAddress.TryParse(settings.LastIcmpScanRangeEnd, out lastIcmpScanRangeEnd);
				if (parsedOk)
				{
					appSettings.LastIcmpScanRangeStart = lastIcmpScanRangeStart;
					appSettings.LastIcmpScanRangeEnd = lastIcmpScanRangeEnd;
				}
			}

			// TryParse sets the out value to null on failure, so an unparseable address leaves the
			// earlier value in place.
			if (settings.LastBaseIPAddress != null)
			{
				IPAddress lastBaseIPAddress;
				IPAddress.TryParse(settings.LastBaseIPAddress, out lastBaseIPAddress);
				if (lastBaseIPAddress != null)
				{
					appSettings.LastBaseIPAddress = lastBaseIPAddress;
				}
			}

			// With AppSettings, this goes through the RecentProjects setter, which keeps at most
			// the first four entries.
			if (settings.RecentProjects != null) appSettings.RecentProjects = settings.RecentProjects.ToList();
			
			// The backup interval is rebuilt from whole days, mirroring Save; for example, 30
			// becomes a 30-day TimeSpan.
			appSettings.DefaultProjectSettings = new ProjectSettings(
				settings.SnmpReadCommunity, settings.AutoUpdateSNMP,
                settings.ScheduledBackupStartTime, new TimeSpan(settings.ScheduledBackupInterval, 0, 0, 0), settings.ScheduledBackupEnabled,
				new FirmwareUpgradeSettings(settings.FirmwareUpgradeRetryCount, settings.FirmwareUpgradeNetworkStabilizationTime),
				settings.ShowHostnameAndLocation, settings.SnmpAutoRefreshInterval, settings.AlarmMonitoringSettings, settings.AutoDiscoverUnits,
                new SyslogSettings {IsEnabled = settings.IsSyslogServerEnabled, LineRetainCount = settings.SyslogLineRetainCount});

            // The user-defined commands come from an XML resource embedded in this assembly, not
            // from the settings file. If the resource is missing, UserDefinedCommands is left
            // unchanged.
            var assembly = Assembly.GetExecutingAssembly();
            using (Stream s = assembly.GetManifestResourceStream("DorroZa.DataAccess.UserDefinedCommands.xml"))
            {
                if (s != null)
                {
                    using (var reader = new StreamReader(s, Encoding.UTF8))
                    {
                        appSettings.UserDefinedCommands = XDocument.Load(reader);
                    }
                }
            }
		}
	}
}
