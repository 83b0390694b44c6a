/*
 * Shared state for one network-building wizard run, created once per workflow and handed to every
 * page. It carries the services the pages call, each rejected at construction if null. It also
 * holds mutable values that pages fill in as the wizard advances: the work page reads
 * SelectedNetworkInterface and ProjectTemplate and writes Results, which the result page then
 * reads. Because values pass between pages through these properties, the page order fixed in
 * PageWorkFlow determines which values are already set when a page reads them.
 */
using System;
using System.Threading.Tasks;
using log4net;
using DorroZa.ApplicationServices.Snmp;
using DorroZa.Common;
using DorroZa.DataAccess.ProjectTemplates;
using DorroZa.DataAccess.Settings;
using DorroZa.Gui.ViewModels.Common;
using DorroZa.Gui.ViewModels.Dialogs.NetworkScreenshot;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Models.ProjectTemplates;
using GalaSoft.MvvmLight.Messaging;
using ApplicationServices = DorroZa.ApplicationServices;
using IService = DorroZa.ApplicationServices.ProjectTemplates.NetworkBuilder.IService;
using IVerificationService = DorroZa.ApplicationServices.ProjectTemplates.NetworkBuilder.IVerificationService;

namespace DorroZa.Gui.Wizard.ProjectTemplates.NetworkBuilder
{
  public class WorkFlowContext
  {
    /// <summary>
    /// The workflow is held so pages can advance the wizard themselves, as the work page does with
    /// StepPage once the build finishes.
    /// </summary>
    public WorkFlowContext(IPageWorkFlow workFlow, IUIThreadSynchronizer uiThreadSynchronizer, IDialogService dialogService, DataAccess.ProjectTemplates.IService projectTemplateDataAccessService, ILocalInterface localInterfaceService, IService networkBuilderService, IAppSettings appSettings, IStandardOperations standardOperations, GalaSoft.MvvmLight.Messaging.IMessenger messenger, IVerificationService verificationService, log4net.ILog log, ViewModels.Dialogs.NetworkScreenshot.IDialogViewModelFactory networkScreenshotDialogViewModelFactory, ApplicationServices.Snmp.IService snmpService)
    {
      if (workFlow == null)
        throw new ArgumentNullException(nameof(workFlow));

      if (uiThreadSynchronizer == null)
        throw new ArgumentNullException(nameof(uiThreadSynchronizer));

      if (dialogService == null)
        throw new ArgumentNullException(nameof(dialogService));

      if (projectTemplateDataAccessService == null)
        throw new ArgumentNullException(nameof(projectTemplateDataAccessService));

      if (localInterfaceService == null)
        throw new ArgumentNullException(nameof(localInterfaceService));

      if (networkBuilderService == null)
        throw new ArgumentNullException(nameof(networkBuilderService));

      if (appSettings == null)
        throw new ArgumentNullException(nameof(appSettings));

      if (standardOperations == null)
        throw new ArgumentNullException(nameof(standardOperations));

      if (messenger == null)
        throw new ArgumentNullException(nameof(messenger));

      if (verificationService == null)
        throw new ArgumentNullException(nameof(verificationService));

      if (log == null)
        throw new ArgumentNullException(nameof(log));

      if (networkScreenshotDialogViewModelFactory == null)
        throw new ArgumentNullException(nameof(networkScreenshotDialogViewModelFactory));

      if (snmpService == null)
        throw new ArgumentNullException(nameof(snmpService));

      // Every argument has been checked by this point, so each get-only service property is
      // non-null for the context's whole lifetime.
      WorkFlow = workFlow;
      UIThreadSynchronizer = uiThreadSynchronizer;
      DialogService = dialogService;
      ProjectTemplateDataAccessService = projectTemplateDataAccessService;
      NetworkBuilderService = networkBuilderService;
      LocalInterfaceService = localInterfaceService;
      ApplicationSettings = appSettings;
      StandardOperations = standardOperations;
      Messenger = messenger;
      VerificationService = verificationService;
      Log = log;
      NetworkScreenshotDialogViewModelFactory = networkScreenshotDialogViewModelFactory;
      SnmpService = snmpService;
    }

    public IDialogViewModelFactory NetworkScreenshotDialogViewModelFactory { get; }
    /// <summary>
    /// Path, Password, SelectedNetworkInterface and ProjectTemplate start null and are not checked;
    /// a page reading one relies on an earlier page having set it.
    /// </summary>
    public string Path { get; set; }
    public string Password { get; set; }
    public INetworkAdapter SelectedNetworkInterface { get; set; }
    /// <summary>
    /// Holds the whole build task rather than its value, so a failure is kept too. Read Exception
    /// before Result, since Result on a faulted task throws an AggregateException.
    /// </summary>
    public Task<ApplicationServices.ProjectTemplates.NetworkBuilder.Result> Results { get; set; }
    public IProjectTemplate ProjectTemplate { get; set; }
    public IPageWorkFlow WorkFlow { get; }
    public IUIThreadSynchronizer UIThreadSynchronizer { get; }
    public IDialogService DialogService { get; }
    public DataAccess.ProjectTemplates.IService ProjectTemplateDataAccessService { get; }
    public ILocalInterface LocalInterfaceService { get; }
    public IService NetworkBuilderService { get; }
    public IAppSettings ApplicationSettings { get; }
    public IStandardOperations StandardOperations { get; }
    public GalaSoft.MvvmLight.Messaging.IMessenger Messenger { get; }
    /// <summary>
    /// Unlike the other services here, this one and SnmpService have setters. A page can replace
    /// them after construction without going through the constructor's null check.
    /// </summary>
    public IVerificationService VerificationService { get; set; }
    public ILog Log { get; }
    public ApplicationServices.Snmp.IService SnmpService { get; set; }
  }
}
