/*
 * Carries the services and the mutable state shared by the export wizard's pages. The services are
 * fixed at construction and rejected when null. Path, Password, ShouldPasswordProtectFile and
 * ProjectTemplate are plain settable values with no checks. The work page writes ProjectTemplate
 * and the result page reads all four, so the result page relies on the work page having run first.
 */
using System;
using System.Threading.Tasks;
using DorroZa.ApplicationServices;
using DorroZa.Common;
using DorroZa.DataAccess.Settings;
using DorroZa.Models.ProjectTemplates;

namespace DorroZa.Gui.Wizard.ProjectTemplates.Export
{
	public class WorkFlowContext
	{
		public WorkFlowContext(
			IPageWorkFlow workFlow,
			IUIThreadSynchronizer uiThreadSynchronizer,
			DorroZa.ApplicationServices.ProjectTemplates.Export.IService projectTemplateExportService,
			IGlobalState globalState,
			IDialogService dialogService,
			DorroZa.DataAccess.ProjectTemplates.IService projectTemplateDataAccessService,
			ITopologyScreenShotSource screenShotSource,
			IAppSettings appSettings)
		{
			if (workFlow == null) throw new ArgumentNullException(nameof(workFlow));
			if (uiThreadSynchronizer == null) throw new ArgumentNullException(nameof(uiThreadSynchronizer));
			if (projectTemplateExportService == null) throw new ArgumentNullException(nameof(projectTemplateExportService));
			if (globalState == null) throw new ArgumentNullException(nameof(globalState));
			if (dialogService == null) throw new ArgumentNullException(nameof(dialogService));
			if (projectTemplateDataAccessService == null) throw new ArgumentNullException(nameof(projectTemplateDataAccessService));
			if (screenShotSource == null) throw new ArgumentNullException(nameof(screenShotSource));
			if (appSettings == null) throw new ArgumentNullException(nameof(appSettings));

			WorkFlow = workFlow;
			UIThreadSynchronizer = uiThreadSynchronizer;
			ProjectTemplateExportService = projectTemplateExportService;
			GlobalState = globalState;
			DialogService = dialogService;
			ProjectTemplateDataAccessService = projectTemplateDataAccessService;
			ScreenShotSource = screenShotSource;
			ApplicationSettings = appSettings;
		}

		/// <summary>
		/// The result page reads Path, Password and ShouldPasswordProtectFile when it saves;
		/// Password is used only while ShouldPasswordProtectFile is true.
		/// </summary>
		public string Path { get; set; }
		public string Password { get; set; }
		public bool ShouldPasswordProtectFile { get; set; }
		/// <summary>
		/// Holds the export task rather than its value, so a failed export is kept and its
		/// exception is raised only when Result is read.
		/// </summary>
		public Task<IProjectTemplate> ProjectTemplate { get; set; }

		/// <summary>
		/// The workflow that owns this context; pages call StepPage on it to advance.
		/// </summary>
		public IPageWorkFlow WorkFlow { get; }
		public IUIThreadSynchronizer UIThreadSynchronizer { get; }
		public DorroZa.ApplicationServices.ProjectTemplates.Export.IService ProjectTemplateExportService { get; }
		public IGlobalState GlobalState { get; }
		public IDialogService DialogService { get; }
		public DorroZa.DataAccess.ProjectTemplates.IService ProjectTemplateDataAccessService { get; }
		public ITopologyScreenShotSource ScreenShotSource { get; }
		public IAppSettings ApplicationSettings { get; }
	}
}
