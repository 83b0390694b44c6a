/*
 * Defines the three-page wizard for exporting a project template: path selection, then the export
 * work, then the result. All three pages share one WorkFlowContext, so values set on one page are
 * read by the later ones.
 */
using System;
using DorroZa.ApplicationServices;
using DorroZa.Common;
using DorroZa.DataAccess.Settings;

namespace DorroZa.Gui.Wizard.ProjectTemplates.Export
{
	public class PageWorkFlow : PageWorkFlowBase
	{
		public PageWorkFlow(
			IDialogService dialogService,
			IUIThreadSynchronizer uiThreadSynchronizer,
			DorroZa.ApplicationServices.ProjectTemplates.Export.IService projectTemplateExportService,
			IGlobalState globalState,
			DorroZa.DataAccess.ProjectTemplates.IService projectTemplateDataAccessService,
			ITopologyScreenShotSource screenShotSource,
			IAppSettings appSettings)
		{
			if (dialogService == null) throw new ArgumentNullException(nameof(dialogService));

			// The context receives this workflow before Pages is assigned; it only stores the
			// reference, which pages later use to call StepPage.
			var workFlowContext = new WorkFlowContext(this, uiThreadSynchronizer, projectTemplateExportService, globalState, dialogService, projectTemplateDataAccessService, screenShotSource, appSettings);
			Pages = new IPage[]
			{
				new PathSelection.Page(workFlowContext),
				new Work.Page(workFlowContext),
				new Result.Page(workFlowContext),
			};
		}

		public override string Title => "Export project template";
	}
}
