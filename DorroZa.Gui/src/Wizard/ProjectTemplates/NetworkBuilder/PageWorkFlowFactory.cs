/*
 * Holds the services the network-building wizard needs and builds a fresh PageWorkFlow from them
 * on each Create call. The constructor rejects any null service up front, so a misconfigured
 * container fails when the factory is made rather than when the wizard opens. Each Create call
 * constructs a new workflow, and that workflow builds its own new WorkFlowContext and pages.
 * Wizard state such as the chosen template or the build result therefore never carries over from
 * one run to the next.
 */
using System;
using log4net;
using DorroZa.ApplicationServices.Snmp;
using DorroZa.Common;
using DorroZa.DataAccess.ProjectTemplates;
using DorroZa.DataAccess.Settings;
using DorroZa.Gui.ViewModels.Common;
using DorroZa.Gui.ViewModels.Dialogs.NetworkScreenshot;
using IService = DorroZa.ApplicationServices.ProjectTemplates.NetworkBuilder.IService;
using IVerificationService = DorroZa.ApplicationServices.ProjectTemplates.NetworkBuilder.IVerificationService;

namespace DorroZa.Gui.Wizard.ProjectTemplates.NetworkBuilder
{
  public class PageWorkFlowFactory : IPageWorkFlowFactory
  {
    /// <summary>
    /// Captured services, passed unchanged to every workflow this factory creates, so all wizard
    /// runs share these same instances.
    /// </summary>
    private readonly IDialogService m_dialogService;
    private readonly IUIThreadSynchronizer m_uiThreadSynchronizer;
    private readonly DataAccess.ProjectTemplates.IService m_projectTemplateDataAccessService;
    private readonly ILocalInterface m_localInterfaceService;
    private readonly ApplicationServices.ProjectTemplates.NetworkBuilder.IService m_networkBuilderService;
    private readonly IAppSettings m_appSettings;
    private readonly IStandardOperations m_standardOperations;
    private readonly GalaSoft.MvvmLight.Messaging.IMessenger m_messenger;
    private readonly IVerificationService m_verificationService;
    private readonly ILog m_log;
    private readonly ApplicationServices.Snmp.IService m_snmpService;
    private readonly IDialogViewModelFactory m_networkScreenshotDialogViewModelFactory;

    /// <summary>
    /// The parameter order here differs from PageWorkFlow's: here the SNMP service comes before the
    /// network screenshot dialog factory, and there it comes after.
    /// </summary>
    public PageWorkFlowFactory(IDialogService dialogService, IUIThreadSynchronizer uiThreadSynchronizer, DataAccess.ProjectTemplates.IService projectTemplateDataAccessService, ILocalInterface localInterfaceService, ApplicationServices.ProjectTemplates.NetworkBuilder.IService networkBuilderService, IAppSettings appSettings, IStandardOperations standardOperations, GalaSoft.MvvmLight.Messaging.IMessenger messenger, IVerificationService verificationService, ILog log, ApplicationServices.Snmp.IService snmpService, IDialogViewModelFactory networkScreenshotDialogViewModelFactory)
    {
      // The checks run in parameter order, so only the first null argument found is named in the
      // thrown ArgumentNullException.
      if (dialogService == null)
        throw new ArgumentNullException(nameof(dialogService));

      if (uiThreadSynchronizer == null)
        throw new ArgumentNullException(nameof(uiThreadSynchronizer));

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

      if (snmpService == null)
        throw new ArgumentNullException(nameof(snmpService));

      if (networkScreenshotDialogViewModelFactory == null)
        throw new ArgumentNullException(nameof(networkScreenshotDialogViewModelFactory));

      m_dialogService = dialogService;
      m_uiThreadSynchronizer = uiThreadSynchronizer;
      m_projectTemplateDataAccessService = projectTemplateDataAccessService;
      m_localInterfaceService = localInterfaceService;
      m_networkBuilderService = networkBuilderService;
      m_appSettings = appSettings;
      m_standardOperations = standardOperations;
      m_messenger = messenger;
      m_verificationService = verificationService;
      m_log = log;
      m_snmpService = snmpService;
      m_networkScreenshotDialogViewModelFactory = networkScreenshotDialogViewModelFactory;
    }

    /// <summary>
    /// Returns a new workflow on each call. The last two arguments are passed in the reverse of
    /// this constructor's order to match PageWorkFlow's parameter list.
    /// </summary>
    public IPageWorkFlow Create()
    {
      return new PageWorkFlow(m_dialogService,
                          m_uiThreadSynchronizer,
                          m_projectTemplateDataAccessService,
                          m_localInterfaceService,
                          m_networkBuilderService,
                          m_appSettings,
                          m_standardOperations,
                          m_messenger,
                          m_verificationService,
                          m_log,
                          m_networkScreenshotDialogViewModelFactory,
                          m_snmpService);
    }
  }
}
