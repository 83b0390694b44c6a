/*
 * Backs the project-settings dialog. On construction it asks the injected view-model factory for
 * an editable view model built from the project's current settings, and exposes it as
 * ProjectViewModel for binding. When Apply runs, the edited values are read back, turned into a
 * new settings object by the settings factory and assigned to the project. A saved message then
 * goes out over the messenger and the dialog closes. Nothing in this class writes to the project
 * except Apply.
 */
using System;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using DorroZa.Common;
using DorroZa.Gui.Messages;
using DorroZa.Models;
using ICommand = System.Windows.Input.ICommand;

namespace DorroZa.Gui.ViewModels.Dialogs.ProjectSettings
{
    public class DialogViewModel : DialogViewModelBase, IDialogViewModel
    {
        /// <summary>
        /// Project whose Settings are read once in the constructor and replaced as a whole by
        /// Apply.
        /// </summary>
        private readonly IProject m_project;
        /// <summary>
        /// Used only to broadcast ProjectSettingsSavedMsg after the new settings have been
        /// assigned.
        /// </summary>
        private readonly IMessenger m_messenger;
        /// <summary>
        /// Builds the replacement settings object from the edited values; the project's existing
        /// settings object is not modified in place.
        /// </summary>
        private readonly IProjectSettingsFactory m_projectSettingsFactory;

        /// <exception cref="ArgumentNullException">
        /// <para><paramref name="project"/> is <c>null</c>.</para>
        /// <para>- or -</para>
        /// <para><paramref name="messenger"/> is <c>null</c>.</para>
        /// <para>- or -</para>
        /// <para><paramref name="projectSettingsViewModelFactory"/> is <c>null</c>.</para>
        /// <para>- or -</para>
        /// <para><paramref name="projectSettingsFactory"/> is <c>null</c>.</para>
        /// </exception>
        public DialogViewModel(IProject project, IMessenger messenger,
            IViewModelFactory projectSettingsViewModelFactory, IProjectSettingsFactory projectSettingsFactory)
        {
            if (project == null) throw new ArgumentNullException(nameof(project));
            if (messenger == null) throw new ArgumentNullException(nameof(messenger));
            if (projectSettingsViewModelFactory == null) throw new ArgumentNullException(nameof(projectSettingsViewModelFactory));
            if (projectSettingsFactory == null) throw new ArgumentNullException(nameof(projectSettingsFactory));

            m_project = project;
            m_messenger = messenger;
            m_projectSettingsFactory = projectSettingsFactory;

            // Built once here; Apply later reads every value back from this same instance.
            ProjectViewModel = projectSettingsViewModelFactory.Create(m_project.Settings);
        }

        public IViewModel ProjectViewModel { get; }

        /// <summary>
        /// A new RelayCommand is created on each read of the property, and without a CanExecute
        /// delegate it always reports that it can run.
        /// </summary>
        public ICommand Apply => new RelayCommand(DoApplySettings);

        private void DoApplySettings()
        {
            // Converts view-model units back into model types. The backup interval in whole days
            // becomes a TimeSpan (7 becomes seven days), and the stabilization time in minutes
            // becomes a TimeSpan. The SNMP refresh interval is stored as 0 when auto refresh is
            // unchecked: interval 30 with the box cleared saves 0, which the settings view model
            // reads back as disabled. Arguments are positional and several neighbours share a
            // type, such as the bool flags, so their order must match the factory's Create
            // signature.
            m_project.Settings = m_projectSettingsFactory.Create(ProjectViewModel.SnmpReadCommunity, ProjectViewModel.AutoUpdateSNMP,
                ProjectViewModel.ScheduledBackupStartTime, TimeSpan.FromDays(ProjectViewModel.ScheduledBackupInterval),
                ProjectViewModel.ScheduledBackupEnabled, new FirmwareUpgradeSettings(ProjectViewModel.FirmwareUpgradeRetryCount,
                    TimeSpan.FromMinutes(ProjectViewModel.FirmwareUpgradeNetworkStabilizationTimeInMinutes)),
                ProjectViewModel.ShowHostnameAndLocation, ProjectViewModel.SnmpAutoRefreshEnabled ? ProjectViewModel.SnmpAutoRefreshInterval : 0,
                new AlarmMonitoringSettings
                {
                    Enabled = ProjectViewModel.AlarmMonitoringEnabled,
                    ShouldCombineLinkAndFrntDownAlarms = ProjectViewModel.ShouldCombineLinkAndFrntDownAlarms,
                    CacheExpirationTime =  ProjectViewModel.AlarmCacheExpirationTime,
                    EventLogging = new AlarmMonitoringSettings.EventLoggingSettings
                    {
                        Enabled =  ProjectViewModel.EventLoggingEnabled,
                        ExportDirectoryPath =  ProjectViewModel.EventExportDirectoryPath,
                        LinesPerCsvFile = ProjectViewModel.EventLinesPerCsvFile
                    }
                }, ProjectViewModel.AutoDiscoverUnits,
                new SyslogSettings()
                {
                    IsEnabled = ProjectViewModel.EnableSyslogServer,
                    LineRetainCount = ProjectViewModel.SyslogLineRetainCount
                });

            // Sent after the assignment, so receivers that read the project see the new settings.
            m_messenger.Send(new ProjectSettingsSavedMsg());
            // Reached only if the factory call succeeded; an exception thrown above propagates and
            // leaves the dialog open.
            CloseDialog.Execute(null);
        }
    }
}
