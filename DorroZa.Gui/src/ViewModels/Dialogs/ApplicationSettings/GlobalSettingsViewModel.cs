/*
 * Holds editable copies of the application-wide settings for the settings dialog. The constructor
 * snapshots values from IAppSettings, and the setters change only local fields and raise change
 * notifications. The owning dialog reads the properties back when it applies. Four browse commands
 * open file or folder dialogs through the dialog service and assign the chosen path through the
 * matching setter.
 */
using System;
using System.Collections.Generic;
using System.Windows.Input;
using ICommand = System.Windows.Input.ICommand;
using GalaSoft.MvvmLight.CommandWpf;
using DorroZa.Common;
using DorroZa.DataAccess.Settings;
using DorroZa.Gui.ViewModels.Dialogs;

namespace DorroZa.Gui.ViewModels.Dialogs.ApplicationSettings
{
    public class GlobalSettingsViewModel : WeViewModelBase, IGlobalSettingsViewModel
    {
        private readonly IDialogService m_dialogService;

        /// <summary>
        /// Both arguments are required. appSettings is read only here and not kept, so later
        /// changes to it are not seen by this instance.
        /// </summary>
        public GlobalSettingsViewModel(IDialogService dialogService, IAppSettings appSettings)
        {
            if (dialogService == null) throw new ArgumentNullException("dialogService");
            if (appSettings == null) throw new ArgumentNullException("appSettings");

            m_dialogService = dialogService;
            FirmwareFolder = appSettings.FirmwareFolderPath;
            ExternalEditor = appSettings.ExternalEditor;
            SshClientPath = appSettings.SshClientPath;
            SshClientParams = appSettings.SshClientParams;
            ExternalDiffviewer = appSettings.ExternalDiffviewer;
            // Derived from the path assigned just above, so this line must stay after it. A null
            // or empty path starts the option off.
            UseExternalDiffviewer = !string.IsNullOrEmpty(ExternalDiffviewer);
            SshClientType = appSettings.SshClientType;
            ShowUserInterfaceForAdvancedUsers = appSettings.ShowUserInterfaceForAdvancedUsers;
        }

        /// <summary>
        /// A fixed choice list for the SSH client selector: Putty, then Custom. A new iterator is
        /// returned on each read.
        /// </summary>
        public IEnumerable<SshClientType> SshClientTypes
        {
            get
            {
                yield return SshClientType.Putty;
                yield return SshClientType.Custom;
            }
        }

        private SshClientType m_sshClientType;
        public SshClientType SshClientType
        {
            set
            {
                if (m_sshClientType == value) return;
                m_sshClientType = value;
                // SshClientTypeIsPutty is computed from SshClientType, so it is notified as well.
                // Bindings on it would otherwise keep the old value.
                RaisePropertyChanged(() => SshClientTypeIsPutty);
                RaisePropertyChanged(() => SshClientType);
            }
            get { return m_sshClientType; }
        }

        public bool SshClientTypeIsPutty
        {
            get
            {
                return SshClientType==SshClientType.Putty;
            }
        }

        public bool IsModified { get { return true; } }

        private string m_firmwareFolder;
        public string FirmwareFolder
        {
            get { return m_firmwareFolder; }
            set
            {
                // Uses ordinal comparison, so only an exact character match counts as unchanged,
                // and two nulls are equal; in those cases no notification fires.
                if (string.Equals(m_firmwareFolder, value, StringComparison.Ordinal)) return;
                m_firmwareFolder = value;
                // Also notifies BrowseForFirmwareFolder. Because that getter builds a new
                // RelayCommand, a view that re-reads it gets a new command object.
                RaisePropertyChanged(() => BrowseForFirmwareFolder);
                RaisePropertyChanged(() => FirmwareFolder);
            }
        }

        private string m_externalEditor;
        public string ExternalEditor
        {
            get { return m_externalEditor; }
            set
            {
                if (string.Equals(m_externalEditor, value, StringComparison.Ordinal)) return;
                m_externalEditor = value;
                RaisePropertyChanged(() => BrowseForExternalEditor);
                RaisePropertyChanged(() => ExternalEditor);
            }
        }

        private string m_sshClientPath;
        public string SshClientPath
        {
            get { return m_sshClientPath; }
            set
            {
                if (string.Equals(m_sshClientPath, value, StringComparison.Ordinal)) return;
                m_sshClientPath = value;
                RaisePropertyChanged(() => BrowseForSshClient);
                RaisePropertyChanged(() => SshClientPath);
            }
        }

        private string m_sshClientParams;
        public string SshClientParams
        {
            get { return m_sshClientParams; }
            set
            {
                if (string.Equals(m_sshClientParams, value, StringComparison.Ordinal)) return;
                m_sshClientParams = value;
                RaisePropertyChanged(() => SshClientParams);
            }
        }

        private string m_externalDiffviewer;
        public string ExternalDiffviewer
        {
            get { return m_externalDiffviewer; }
            set
            {
                if (string.Equals(m_externalDiffviewer, value, StringComparison.Ordinal)) return;
                m_externalDiffviewer = value;
                RaisePropertyChanged(() => BrowseForExternalDiffviewer);
                RaisePropertyChanged(() => ExternalDiffviewer);
            }
        }

        private bool m_useExternalDiffviewer;
        public bool UseExternalDiffviewer
        {
            get { return m_useExternalDiffviewer; }
            set
            {
                if (m_useExternalDiffviewer == value) return;
                m_useExternalDiffviewer = value;
                RaisePropertyChanged(() => UseExternalDiffviewer);
            }
        }

        private bool m_showUserInterfaceForAdvancedUsers;
        public bool ShowUserInterfaceForAdvancedUsers
        {
            set
            {
                if (m_showUserInterfaceForAdvancedUsers == value) return;
                m_showUserInterfaceForAdvancedUsers = value;
                RaisePropertyChanged(()=>ShowUserInterfaceForAdvancedUsers);
            }
            get
            {
                return m_showUserInterfaceForAdvancedUsers;
            }
        }

        /// <summary>
        /// Each getter returns a new RelayCommand on every read, created without a CanExecute
        /// condition.
        /// </summary>
        public ICommand BrowseForFirmwareFolder { get { return new RelayCommand(DoBrowseForFirmwareFolder); } }
        public ICommand BrowseForExternalEditor { get { return new RelayCommand(DoBrowseForExternalEditor); } }
        public ICommand BrowseForSshClient { get { return new RelayCommand(DoBrowseForSshClient); } }
        public ICommand BrowseForExternalDiffviewer { get { return new RelayCommand(DoBrowseForExternalDiffviewer); } }

        /// <summary>
        /// The dialog opens at the current folder. A null or empty result, as from cancelling,
        /// leaves FirmwareFolder unchanged.
        /// </summary>
        private void DoBrowseForFirmwareFolder()
        {
            var selectedDirectory = m_dialogService.OpenFolderDialog(FirmwareFolder);
            if (!string.IsNullOrEmpty(selectedDirectory))
            {
                FirmwareFolder = selectedDirectory;
            }
        }

        /// <summary>
        /// Starts from the current ExternalEditor value, with a filter showing only .exe files, and
        /// a null or empty result keeps the old path. The SSH client and diff viewer methods below
        /// follow the same pattern.
        /// </summary>
        private void DoBrowseForExternalEditor()
        {
            var filename = m_dialogService.OpenFileDialog(
                "", ExternalEditor, ".exe",
                "Executable|*.exe");

            if (!string.IsNullOrEmpty(filename))
            {
                ExternalEditor = filename;
            }
        }
        private void DoBrowseForSshClient()
        {
            var filename = m_dialogService.OpenFileDialog(
                "", SshClientPath, ".exe",
                "Executable|*.exe");

            if (!string.IsNullOrEmpty(filename))
            {
                SshClientPath = filename;
            }
        }

        /// <summary>
        /// Choosing a file here does not turn UseExternalDiffviewer on. The path is kept by Apply
        /// only if that option is also set.
        /// </summary>
        private void DoBrowseForExternalDiffviewer()
        {
            var filename = m_dialogService.OpenFileDialog(
                "", ExternalDiffviewer, ".exe",
                "Executable|*.exe");

            if (!string.IsNullOrEmpty(filename))
            {
                ExternalDiffviewer = filename;
            }
        }


    }
}
