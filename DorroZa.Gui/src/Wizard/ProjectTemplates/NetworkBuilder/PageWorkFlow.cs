/*
 * Defines the network-building wizard as five pages in a fixed order: path selection, initial
 * operator instruction, work, final operator instruction and result. All pages share one
 * WorkFlowContext. That context also holds this workflow, so the work page can advance the wizard
 * itself when building ends, and the result page can read what the work page stored.
 */
using System;

namespace DorroZa.Gui.Wizard.ProjectTemplates.NetworkBuilder
{
  public class PageWorkFlow : PageWorkFlowBase
  {
    public PageWorkFlow(IDialogService dialogService,
                    Common.IUIThreadSynchronizer uiThreadSynchronizer,
                    DataAccess.ProjectTemplates.IService projectTemplateDataAccessService,
                    Common.ILocalInterface localInterfaceService,
                    ApplicationServices.ProjectTemplates.NetworkBuilder.IService networkBuilderService,
                    DataAccess.Settings.IAppSettings appSettings,
                    ViewModels.Common.IStandardOperations standardOperations,
                    GalaSoft.MvvmLight.Messaging.IMessenger messenger,
                    ApplicationServices.ProjectTemplates.NetworkBuilder.IVerificationService verificationService,
                    log4net.ILog log,
                    ViewModels.Dialogs.NetworkScreenshot.IDialogViewModelFactory networkScreenshotDialogViewModelFactory,
                    ApplicationServices.Snmp.IService snmpService)
    {
      // Only the dialog service is checked here. Every other argument, including this workflow, is
      // null-checked by the WorkFlowContext constructor on the next line, which throws before any
      // page is built.
      if (dialogService == null)
        throw new ArgumentNullException(nameof(dialogService));

      WorkFlowContext workFlowContext = new WorkFlowContext(this, uiThreadSynchronizer, dialogService, projectTemplateDataAccessService, localInterfaceService, networkBuilderService, appSettings, standardOperations, messenger, verificationService, log, networkScreenshotDialogViewModelFactory, snmpService);
      Pages = new IPage[] {
        new PathSelection.Page(workFlowContext),
        new InitialOperatorInstruction.Page(workFlowContext),
        new Work.Page(workFlowContext),
        new FinalOperatorInstruction.Page(workFlowContext),
        new Result.Page(workFlowContext)
      };
    }

    public override string Title => "Build network from template";
  }
}
