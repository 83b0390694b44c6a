/*
 * Drives the lifecycle of the single open project held in the global state: creating, opening,
 * saving and closing it, plus cancelling running commands. Every switch follows the same order:
 * warn about critical commands and recipient concerns, offer to save unsaved changes, stop alarms,
 * save auxiliary data, close the old project, install the new one and initialize alarms on it.
 * Saving uses the dialog service for file names, the project service for writing and the messenger
 * to announce the outcome. Each assignment of the current project also resets the action manager.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using GalaSoft.MvvmLight.Messaging;
using log4net;
using VendorBranding;
using DorroZa.Gui.Messages;
using DorroZa.ApplicationServices;
using DorroZa.ApplicationServices.Alarms;
using DorroZa.ApplicationServices.Clipart;
using DorroZa.Common;
using DorroZa.DataAccess.Projects.Service;
using DorroZa.DataAccess.Settings;
using DorroZa.Gui.ViewModels.Dialogs.PasswordQuery;

namespace DorroZa.Gui.ViewModels.Common {
  public class StandardOperations : IStandardOperations {
    private readonly IDialogService m_dialogService;
    private readonly IProjectService m_projectService;
    private readonly IMessenger m_messenger;
    private readonly ILog m_log;
    private readonly IAppSettings m_appSettings;
    private readonly IVendor m_vendor;
    private readonly IUIThreadSynchronizer m_uiThreadSynchronizer;
    private readonly IAlarmService m_alarmService;
    private readonly IGlobalState m_globalState;
    private readonly IActionManager m_actionManager;
    private readonly IService m_clipartService;
    private readonly ICommandRunnerService m_commandRunnerService;
    private readonly IRunningCommands m_runningCommands;
    private readonly INetworkWideTaskRunner m_networkWideTaskRunner;

    public StandardOperations(IDialogService dialogService, IProjectService projectService, IMessenger messenger, ILog log, IAppSettings appSettings, IVendor vendor, IRunningCommands runningCommands, IUIThreadSynchronizer uiThreadSynchronizer, IAlarmService alarmService, IGlobalState globalState, IActionManager actionManager, IService clipartService, ICommandRunnerService commandRunnerService, INetworkWideTaskRunner networkWideTaskRunner) {
      if (dialogService == null)
        throw new ArgumentNullException("dialogService");
      if (projectService == null)
        throw new ArgumentNullException("projectService");
      if (messenger == null)
        throw new ArgumentNullException("messenger");
      if (log == null)
        throw new ArgumentNullException("log");
      if (appSettings == null)
        throw new ArgumentNullException("appSettings");
      if (vendor == null)
        throw new ArgumentNullException("vendor");
      if (runningCommands == null)
        throw new ArgumentNullException("runningCommands");
      if (uiThreadSynchronizer == null)
        throw new ArgumentNullException("uiThreadSynchronizer");
      if (alarmService == null)
        throw new ArgumentNullException("alarmService");
      if (globalState == null)
        throw new ArgumentNullException("globalState");
      if (actionManager == null)
        throw new ArgumentNullException("actionManager");
      if (clipartService == null)
        throw new ArgumentNullException("clipartService");
      if (commandRunnerService == null)
        throw new ArgumentNullException("commandRunnerService");
      if (networkWideTaskRunner == null)
        throw new ArgumentNullException("networkWideTaskRunner");
      m_dialogService = dialogService;
      m_projectService = projectService;
      m_messenger = messenger;
      m_log = log;
      m_appSettings = appSettings;
      m_vendor = vendor;
      m_runningCommands = runningCommands;
      m_uiThreadSynchronizer = uiThreadSynchronizer;
      m_alarmService = alarmService;
      m_globalState = globalState;
      m_actionManager = actionManager;
      m_clipartService = clipartService;
      m_commandRunnerService = commandRunnerService;
      m_networkWideTaskRunner = networkWideTaskRunner;
    }

    /// <summary>
    /// Startup path with no prompts and no project to close. The fresh project is installed, which
    /// resets the action manager, before alarms are initialized for it.
    /// </summary>
    public void Bootstrap() {
      var newProject = m_projectService.New();
      CurrentlyOpenProject = newProject;
      m_alarmService.Initialize(newProject);
    }

    public bool New() {
      // Both queries run before anything is stopped or closed, so declining either one leaves the
      // current project and its alarms untouched.
      if (!QueryUserToContinueWith("Do you want to create a new project?"))
        return false;
      if (!QueryUnsavedChanges())
        return false;
      m_alarmService.Stop();
      // Auxiliary data is written before Close, so it is taken from the project while it is still
      // open.
      SavePossibleAuxiliaryData(CurrentlyOpenProject);
      m_projectService.Close(CurrentlyOpenProject);
      var newProject = m_projectService.New();
      CurrentlyOpenProject = newProject;
      m_alarmService.Initialize(newProject);
      m_log.Debug("New project");
      return true;
    }

    public bool QueryUnsavedChanges() {
      // A clean project passes straight through without a dialog.
      if (!CurrentlyOpenProject.IsDirty)
        return true;
      // Cancel is the default answer. Yes saves and continues, No continues without saving, and
      // Cancel aborts the caller's operation.
      var result = m_dialogService.MessageBox("You have unsaved changes. Do you wish to save them before continuing?", "Unsaved changes",
        MessageBoxButton.YesNoCancel,
        MessageBoxResult.Cancel,
        MessageBoxImage.Question);
      if (result == MessageBoxResult.No)
        return true;
      if (result == MessageBoxResult.Cancel)
        return false;
      try {
        // A project that already has a valid name is saved in place. Otherwise SaveAs prompts for
        // a file, and a cancelled prompt aborts the operation.
        if (CurrentlyOpenProject.HasValidName)
          Save();
        else {
          if (!SaveAs()) return false;
        }
        return true;
      }
      catch (Exception ex) {
        // Save and SaveAs send their own error message and rethrow. Here the failure is logged,
        // shown to the user and turned into false, so the calling operation stops.
        m_log.ErrorFormat("An error occurred during save: {0}", ex);
        m_dialogService.MessageBox("An error occurred.", "Error", MessageBoxButton.OK, MessageBoxImage.Stop);
        return false;
      }
    }

    public bool QueryUserToContinueWith(string operationContextMessage) {
      // One warning per critical command type, however many instances of it are running.
      var criticalCommandWarnings = m_runningCommands.GetRunningCommandsOfType<ICriticalCommand>().DistinctBy(c => c.GetType()).Select(c => c.DescriptionOfCriticality);
      var closeProjectMessage = new QueryCloseProjectMessage();
      // Recipients add their warnings to the message during Send, so WarningMessages is read only
      // after the send returns.
      m_messenger.Send(closeProjectMessage);
      var recipientWarnings = closeProjectMessage.WarningMessages;
      var messages = criticalCommandWarnings.Concat(recipientWarnings).ToArray();
      if (messages.Length == 0)
        return true;
      // For example, two warnings produce the question followed by two lines, each starting with
      // three spaces and a bullet. With no warnings the user is not asked at all. The default
      // answer is No.
      var message = string.Format("{0}\r\n   • {1}", operationContextMessage, string.Join("\r\n   • ", messages));
      var result = m_dialogService.MessageBox(message, "Warning", MessageBoxButton.YesNo, MessageBoxResult.No, MessageBoxImage.Warning);
      return result == MessageBoxResult.Yes;
    }

    public void Save() {
      try {
        m_log.DebugFormat("Before querying file name.");
        // A stored FileName is reused without asking. Only an unsaved project prompts, and a
        // cancelled prompt returns without saving or sending any message.
        var fileName = CurrentlyOpenProject.FileName ?? QuerySaveFileName();
        m_log.DebugFormat("Selected file name: {0}", fileName);
        if (fileName == null)
          return;
        m_log.DebugFormat("Asking project service to save project to file: {0}", fileName);
        // Clipart is garbage-collected and auxiliary data saved before the archive is written, so
        // the file holds the current state.
        m_clipartService.GarbageCollect();
        SavePossibleAuxiliaryData(CurrentlyOpenProject);
        m_projectService.Save(CurrentlyOpenProject, fileName, CurrentlyOpenProject.Password);
        // The file name, dirty flag and NewlyDetected tags change only after a successful write; a
        // throwing Save leaves the project dirty.
        CurrentlyOpenProject.FileName = fileName;
        CurrentlyOpenProject.IsDirty = false;
        m_log.DebugFormat("Project is made fresh (IsDirty = false)");
        MarkAllNodesAsNotNew();
        m_log.DebugFormat("Sending ProjectSavedMessage");
        m_messenger.Send(ProjectSavedMessage.Ok(CurrentlyOpenProject.Name));
      }
      catch (Exception ex) {
        m_log.DebugFormat("Failed to save file: {0}", ex.Message);
        m_messenger.Send(ProjectSavedMessage.Error(ex.Message));
        // Rethrown so callers such as QueryUnsavedChanges can react; the error message has already
        // gone out.
        throw;
      }
    }

    private string QuerySaveFileName() {
      return m_dialogService.SaveFileDialog(
        m_appSettings.DefaultProjectArchiveFolder, "",
        $"*.{m_vendor.ProjectArchiveFileExtension}",
        $"{m_vendor.ProductName} Project Files (*.{m_vendor.ProjectArchiveFileExtension})|*.{m_vendor.ProjectArchiveFileExtension}|All Files (*.*)|*.*");
    }

    public bool SaveAs() {
      // Tracks whether alarms are frozen, so the finally block thaws them only when an exception
      // escaped between Freeze and Thaw, and never twice.
      var necessaryToThawAlarms = false;
      try {
        m_log.DebugFormat("Before querying file name.");
        var fileName = QuerySaveFileName();
        m_log.DebugFormat("Selected file name: {0}", fileName);
        if (fileName == null)
          return false;
        m_log.DebugFormat("Freezing alarm service, and asking project service to save project to file");
        // Unlike Save, SaveAs freezes alarms for the duration of the write and records the file
        // among the recent projects.
        m_alarmService.Freeze();
        necessaryToThawAlarms = true;
        m_clipartService.GarbageCollect();
        SavePossibleAuxiliaryData(CurrentlyOpenProject);
        m_projectService.Save(CurrentlyOpenProject, fileName, CurrentlyOpenProject.Password);
        m_alarmService.Thaw();
        necessaryToThawAlarms = false;
        m_log.DebugFormat("Thawing alarm service");
        CurrentlyOpenProject.FileName = fileName;
        CurrentlyOpenProject.IsDirty = false;
        m_log.DebugFormat("Project is made fresh (IsDirty = false)");
        MarkAllNodesAsNotNew();
        m_appSettings.AddRecentProjects(fileName);
        m_log.DebugFormat("Sending ProjectSavedMessage");
        m_messenger.Send(ProjectSavedMessage.Ok(CurrentlyOpenProject.Name));
        return true;
      }
      catch (Exception ex) {
        m_log.DebugFormat("Failed to save file: {0}", ex.Message);
        m_messenger.Send(ProjectSavedMessage.Error(ex.Message));
        throw;
      }
      finally {
        if (necessaryToThawAlarms)
          m_alarmService.Thaw();
      }
    }

    private void MarkAllNodesAsNotNew() {
      foreach (var node in CurrentlyOpenProject.PhysicalNetwork.Nodes.OfType<Models.PhysicalNetwork.IDeviceNode>()) {
        // After a save, no device node counts as newly detected any more.
        node.GetAttachedObject<ApplicationServices.Tagging.ITagHolder>().RemoveTag(ApplicationServices.Tagging.CommonTags.NewlyDetected);
      }
    }

    public Task CancelOperations() {
      // The cancelling dialog is handed to the UI thread from a background task. The continuation
      // then cancels network-wide tasks and all commands.
      return Task.Factory.StartNew(() => m_uiThreadSynchronizer.CallAsync(() => m_dialogService.ShowCancellingOperationsDialog()))
        .ContinueWith(_ => {
          m_networkWideTaskRunner.CancelRunning();
          // Blocks the continuation thread until the CancelAll continuation has run, so the
          // returned task finishes only after the cancelled message has been handed to the UI
          // thread.
          m_commandRunnerService.CancelAll().ContinueWith(t => m_uiThreadSynchronizer.CallAsync(() => m_messenger.Send(new CommandsCancelledMessage()))).Wait();
        });
    }

    public Models.IProject Open(string fileName = null) {
      if (!QueryUserToContinueWith("Do you want to open another project?"))
        return null;
      if (!QueryUnsavedChanges())
        return null;
      if (fileName == null) {
        fileName = m_dialogService.OpenFileDialog(
          m_appSettings.DefaultProjectArchiveFolder, "",
          $"*.{m_vendor.ProjectArchiveFileExtension}",
          $"{m_vendor.ProductName} Project Files (*.{m_vendor.ProjectArchiveFileExtension})|*.{m_vendor.ProjectArchiveFileExtension}|All Files (*.*)|*.*");
      }
      if (fileName == null)
        return null;
      Models.IProject openProject = null;
      try {
        // The first attempt uses no password. Only PasswordRequiredException leads to prompting;
        // other load failures propagate to the caller.
        openProject = m_projectService.Load(fileName, null);
      }
      catch (PasswordRequiredException) {
        string currentPassword = null;
        // Repeats until a load succeeds. Each wrong password raises PasswordRequiredException
        // again and the prompt reopens prefilled with the last attempt; cancelling returns null.
        while (openProject == null) {
          currentPassword = QueryProjectPassword(currentPassword);
          if (currentPassword == null)
            return null;
          try {
            openProject = m_projectService.Load(fileName, currentPassword);
          }
          catch (PasswordRequiredException) {
          }
        }
      }
      // The current project is stopped and closed only after the new one has loaded, so a
      // cancelled or failed load keeps it open.
      m_alarmService.Stop();
      SavePossibleAuxiliaryData(CurrentlyOpenProject);
      m_projectService.Close(CurrentlyOpenProject);
      // A freshly loaded project starts clean.
      openProject.IsDirty = false;
      CurrentlyOpenProject = openProject;
      m_alarmService.Initialize(openProject);
      return openProject;
    }

    /// <summary>
    /// Same switch sequence as the file overload, for a project already in memory; its dirty flag
    /// is left as given.
    /// </summary>
    public void Open(Models.IProject project) {
      if (!QueryUserToContinueWith("Do you want to open another project?")) return;
      if (!QueryUnsavedChanges()) return;
      m_alarmService.Stop();
      SavePossibleAuxiliaryData(CurrentlyOpenProject);
      m_projectService.Close(CurrentlyOpenProject);
      CurrentlyOpenProject = project;
      m_alarmService.Initialize(project);
    }

    private Models.IProject CurrentlyOpenProject {
      get { return m_globalState.CurrentlyOpenProject; }
      set {
        // Every assignment, including the one in Bootstrap, resets the action manager.
        m_globalState.CurrentlyOpenProject = value;
        m_actionManager.Reset();
      }
    }

    private void SavePossibleAuxiliaryData(Models.IProject project) {
      // Projects without a valid name get no auxiliary data saved.
      if (!project.HasValidName)
        return;
      // Listeners get the request first, so they can hand their data over before the project
      // service writes it.
      m_globalState.RaiseSaveAuxiliaryDataRequested();
      m_projectService.SaveAuxiliaryData(project);
    }

    private string QueryProjectPassword(string currentPassword) {
      // Prefilled with the previous attempt, or empty on the first prompt.
      var dialogVm = new DialogViewModel {
        Password = currentPassword ?? ""
      };
      var result = m_dialogService.ShowModal<IDialogViewModel>(dialogVm, false);
      // ShowModal yields a nullable result. Anything but true, including a dialog closed without
      // an answer, counts as cancel and returns null, which ends the password loop in Open.
      if (result != true) return null;
      return dialogVm.Password;
    }

    public void ApplicationShutdown() {
      // Closes the project without asking about unsaved changes; nothing happens when no project
      // is open.
      if (CurrentlyOpenProject == null)
        return;
      m_alarmService.Stop();
      SavePossibleAuxiliaryData(CurrentlyOpenProject);
      m_projectService.Close(CurrentlyOpenProject);
    }
  }
}
