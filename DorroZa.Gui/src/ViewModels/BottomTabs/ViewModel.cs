/*
 * Groups the bottom tab view models and exposes flags that say whether the alarm monitoring and
 * syslog tabs are switched on for the open project. It follows the globally open project. On each
 * change, it unsubscribes from the old project's settings events, subscribes to the new project's,
 * and raises notification for every property. Between project changes, a settings event raises
 * notification only for the flag whose own setting actually toggled.
 */
using System;
using DorroZa.ApplicationServices;
using DorroZa.Common;
using DorroZa.Gui.ViewModels.BottomTabs.AlarmList;
using DorroZa.Gui.ViewModels.BottomTabs.CommunicationSummary;
using DorroZa.Gui.ViewModels.BottomTabs.DeviceList;
using DorroZa.Gui.ViewModels.BottomTabs.ProjectAttachments;
using DorroZa.Gui.ViewModels.BottomTabs.Syslog;
using DorroZa.Gui.ViewModels.BottomTabs.Traps;
using DorroZa.Models;

// ReSharper disable once CheckNamespace
namespace DorroZa.Gui.ViewModels.BottomTabs
{
	public class ViewModel : WeViewModelBase, IViewModel
	{
		IProject m_project;
		readonly ICommandLineSwitches m_commandLineSwitches;

		public ViewModel(DeviceList.IViewModel deviceList, Traps.IViewModel traps, AlarmList.IViewModel alarmList,
		                 CommunicationSummary.IViewModel communicationSummary, ProjectAttachments.IViewModel projectAttachments,
		                 IGlobalState globalState, Syslog.IViewModel syslog, ICommandLineSwitches commandLineSwitches)
		{
			if (deviceList == null) throw new ArgumentNullException("deviceList");
			if (traps == null) throw new ArgumentNullException("traps");
			if (alarmList == null) throw new ArgumentNullException("alarmList");
			if (communicationSummary == null) throw new ArgumentNullException("communicationSummary");
			if (projectAttachments == null) throw new ArgumentNullException("projectAttachments");
			if (globalState == null) throw new ArgumentNullException("globalState");
			if (syslog == null) throw new ArgumentNullException("syslog");
			if (commandLineSwitches == null) throw new ArgumentNullException("commandLineSwitches");

			DeviceList = deviceList;
			Traps = traps;
			AlarmList = alarmList;
			CommunicationSummary = communicationSummary;
			ProjectAttachments = projectAttachments;
			Syslog = syslog;
			m_commandLineSwitches = commandLineSwitches;
			// Subscribing here covers a project already open at construction, before the change
			// handler is attached.
			if (globalState.CurrentlyOpenProject != null)
			{
				WatchProject(globalState.CurrentlyOpenProject);
			}
			m_project = globalState.CurrentlyOpenProject;
			globalState.CurrentlyOpenProjectChanged += project =>
			{
				// The old project is unwatched first so its later settings changes no longer raise
				// notifications here.
				if(m_project != null) UnwatchProject(m_project);
				m_project = project;
				if(project != null) WatchProject(project);
				// Every property is re-raised because both flags depend on which project is open.
				RaiseAllPropertiesChanged();
			};
		}

		void WatchProject(IProject project)
		{
			project.SettingsChanged += OnProjectSettingsChanged;
		}

		void UnwatchProject(IProject project)
		{
			project.SettingsChanged -= OnProjectSettingsChanged;
		}

		void OnProjectSettingsChanged(IProjectSettings oldSettings, IProjectSettings newSettings)
		{
			// Each flag is raised only if its own setting toggled; for example, changing only the
			// syslog enable leaves AlarmMonitoringEnabled quiet.
			if(newSettings.AlarmMonitoring.Enabled != oldSettings.AlarmMonitoring.Enabled) RaisePropertyChanged(() => AlarmMonitoringEnabled);
			if(newSettings.SyslogSettings.IsEnabled != oldSettings.SyslogSettings.IsEnabled) RaisePropertyChanged(() => SyslogServerEnabled);
		}

		public DeviceList.IViewModel DeviceList { get; }
		public Traps.IViewModel Traps { get; }
		public AlarmList.IViewModel AlarmList { get; }
		public CommunicationSummary.IViewModel CommunicationSummary { get; }
		public ProjectAttachments.IViewModel ProjectAttachments { get; }
		public Syslog.IViewModel Syslog { get; }
		/// <summary>
		/// Reads false while no project is open.
		/// </summary>
		public bool AlarmMonitoringEnabled { get { return m_project != null && m_project.Settings.AlarmMonitoring.Enabled; } }

		public bool SyslogServerEnabled
		{
			// All three conditions must hold: an open project, syslog enabled in its settings, and
			// the ExperimentalFeatures switch. The switch is not watched, so only project or
			// settings changes raise notification for this property.
			get { return m_project != null && m_project.Settings.SyslogSettings.IsEnabled && m_commandLineSwitches.ExperimentalFeatures; }
		}
	}
}
