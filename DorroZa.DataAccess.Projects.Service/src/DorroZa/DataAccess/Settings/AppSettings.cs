/*
 * Application settings held in memory. The object loads itself through IAppSettingsService during
 * construction and saves through it whenever a recent project is added. Most values are plain
 * properties filled in by the service. Two properties raise a change event only when the value
 * really differs. The recent-projects list is capped at MaxNumberOfRecentProjects entries both
 * when assigned and when a project is added. InstallationFolder and UsersGuidePath are derived
 * from the executable path after loading.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Windows;
using System.Xml.Linq;
using DorroZa.Common;

namespace DorroZa.DataAccess.Settings
{
	public class AppSettings : IAppSettings
	{
		public const int MaxNumberOfRecentProjects = 4;

		private readonly IAppSettingsService m_appSettingsService;
        private readonly AppWindowSettings m_windowSettings;
		private IList<string> m_recentProjects;
		private string m_deviceRenderingMode;
		private bool m_showUserInterfaceForAdvancedUsers;

		public int CommandRetryCount { get; } = 5;

		public AppSettings(IAppSettingsService appSettingsService, IApplicationEnvironment applicationEnvironment)
		{
			m_appSettingsService = appSettingsService;
			if (appSettingsService == null) throw new ArgumentNullException("appSettingsService");
			if (applicationEnvironment == null) throw new ArgumentNullException("applicationEnvironment");
			
            // These objects must exist before Load runs, because LoadInternal writes into
            // MainWindowSetting, WindowSettings and the recent list instead of replacing them.
            MainWindowSetting = new WindowSetting {Location = null, Size = null, IsMaximized = null};
            m_windowSettings = new AppWindowSettings();
			m_recentProjects = new List<string>();
			appSettingsService.Load(this);

			InstallationFolder = Path.GetDirectoryName(applicationEnvironment.ApplicationExecutablePath);
			UsersGuidePath = Path.Combine(InstallationFolder, "UsersGuide.pdf");
		}

        public string DefaultProjectArchiveFolder { get; set; }
		public string DefaultProjectTemplateFolder { get; set; }
		
		public string InstallationFolder { get; }
		public string UsersGuidePath { get; }

        public XDocument UserDefinedCommands { get; set; }

		public string FirmwareFolderPath { get; set; }

		public string ExternalEditor { get; set; }

		public event Action DeviceRenderingModeChanged;

		public string LayoutAlgorithmType { get; set; }

		public string DeviceRenderingMode
		{
			get { return m_deviceRenderingMode; }
			set
			{
				// Assigning an equal string, compared ordinally, raises no event.
				if (m_deviceRenderingMode == value) return;
				m_deviceRenderingMode = value;
				DeviceRenderingModeChanged?.Invoke();
			}
		}

		public string SshClientPath { get; set; }

		public string SshClientParams { get; set; }
        
        public IProjectSettings DefaultProjectSettings { get; set; }

		public int SnmpTrapItemRetainCount { get; set; }

		public bool PanOnNodeListClick { get; set; }

		public bool AutoScroll { get; set; }

		public SshClientType SshClientType { get; set; }

		public WindowSetting MainWindowSetting { get; }

		public IPAddress LastIcmpScanRangeStart { get; set; }

		public IPAddress LastIcmpScanRangeEnd { get; set; }

		public IPAddress LastBaseIPAddress { get; set; }

		public TimeSpan CliGarbageCollectionCycle => TimeSpan.FromMinutes(2);

        public IAppWindowSettings WindowSettings => m_windowSettings;

		public IList<string> RecentProjects
		{
			get
			{
				return m_recentProjects;
			}
			// Rejects null and copies at most the first four entries into a new list, so later
			// changes to the assigned list do not affect this one.
			set
			{
				if (value == null) throw new ArgumentNullException("value");
				m_recentProjects = value.Take(MaxNumberOfRecentProjects).ToList();
			}
		}

		/// <summary>
		/// Moves a case-insensitive match to the front, replacing it with the new spelling, or
		/// inserts the path at the front. It then trims the list from the end and saves. For
		/// example, [A, B, C, D] with "c" gives [c, A, B, D], and with E gives [E, A, B, C].
		/// </summary>
		public void AddRecentProjects(string project)
		{
			int i = -1;
			// The i < 0 test ends the loop at the first match.
			for (int j = 0; i < 0 && j < m_recentProjects.Count; j++)
			{
				if (String.Equals(m_recentProjects[j], project, StringComparison.OrdinalIgnoreCase)) i = j;
			}
			if (i >= 0)
			{
				m_recentProjects.RemoveAt(i);
				m_recentProjects.Insert(0, project);
			}
			else
			{
				m_recentProjects.Insert(0, project);
			}
			while (m_recentProjects.Count > MaxNumberOfRecentProjects)
			{
				m_recentProjects.RemoveAt(m_recentProjects.Count - 1);
			}
			// Saves the whole settings object, not only the list.
			m_appSettingsService.Save(this);
		}

		public string ExternalDiffviewer { get; set; }

		public string VlanPortProjectionMode { get; set; }

		public int? MainVerticalSplitterPosition { get; set; }

		public int? MainHorizontalSplitterPosition { get; set; }

		public IDictionary<string, int[]> ColumnSizes { get; set; }

		public bool AuthenticatedForSimulation { get; set; }

		public bool ShowUserInterfaceForAdvancedUsers
		{
			get { return m_showUserInterfaceForAdvancedUsers; }
			set
			{
				// Repeated assignment of the same value raises no event.
				if (value == m_showUserInterfaceForAdvancedUsers) return;
				m_showUserInterfaceForAdvancedUsers = value;
				ShowUserInterfaceForAdvancedUsersChanged?.Invoke();
			}
		}

		public event Action ShowUserInterfaceForAdvancedUsersChanged;
	}
}
