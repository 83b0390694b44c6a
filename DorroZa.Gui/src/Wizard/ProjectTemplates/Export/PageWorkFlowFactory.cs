/*
 * Holds the services the export wizard needs and builds a new PageWorkFlow from them on each
 * Create call, so every run gets its own pages and its own WorkFlowContext. CanCreate gates the
 * wizard: it requires an open project that the export service accepts as a template source.
 */
using System;
using DorroZa.ApplicationServices;
using DorroZa.Common;
using DorroZa.DataAccess.Settings;

namespace DorroZa.Gui.Wizard.ProjectTemplates.Export
{
	public class PageWorkFlowFactory : IPageWorkFlowFactory
	{
		private readonly IDialogService m_dialogService;
		private readonly IGlobalState m_globalState;
		private readonly DorroZa.ApplicationServices.ProjectTemplates.Export.IService m_exportService;
		private readonly IUIThreadSynchronizer m_uiThreadSynchronizer;
		private readonly DorroZa.DataAccess.ProjectTemplates.IService m_projectTemplateDataAccessService;
		private readonly ITopologyScreenShotSource m_screenShotSource;
		private readonly IAppSettings m_appSettings;

		public PageWorkFlowFactory(
			IDialogService dialogService,
			IGlobalState globalState,
			DorroZa.ApplicationServices.ProjectTemplates.Export.IService exportService,
			IUIThreadSynchronizer uiThreadSynchronizer,
			DorroZa.DataAccess.ProjectTemplates.IService projectTemplateDataAccessService,
			ITopologyScreenShotSource screenShotSource,
			IAppSettings appSettings)
		{
			// All seven dependencies are checked here, and the fields are readonly, so Create
			// never passes a null service on to PageWorkFlow and WorkFlowContext.
			if (dialogService == null) throw new ArgumentNullException(nameof(dialogService));
			if (globalState == null) throw new ArgumentNullException(nameof(globalState));
			if (exportService == null) throw new ArgumentNullException(nameof(exportService));
			if (uiThreadSynchronizer == null) throw new ArgumentNullException(nameof(uiThreadSynchronizer));
			if (projectTemplateDataAccessService == null) throw new ArgumentNullException(nameof(projectTemplateDataAccessService));
			if (screenShotSource == null) throw new ArgumentNullException(nameof(screenShotSource));
			if (appSettings == null) throw new ArgumentNullException(nameof(appSettings));

			m_dialogService = dialogService;
			m_globalState = globalState;
			m_exportService = exportService;
			m_uiThreadSynchronizer = uiThreadSynchronizer;
			m_projectTemplateDataAccessService = projectTemplateDataAccessService;
			m_screenShotSource = screenShotSource;
			m_appSettings = appSettings;
		}

		/// <summary>
		/// Each call returns a new workflow, so the path, password and exported template from an
		/// earlier run do not carry over.
		/// </summary>
		public IPageWorkFlow Create()
		{
			return new PageWorkFlow(m_dialogService, m_uiThreadSynchronizer, m_exportService, m_globalState, m_projectTemplateDataAccessService, m_screenShotSource, m_appSettings);
		}

		/// <summary>
		/// The null check short-circuits, so CanMakeTemplate is never called without an open
		/// project.
		/// </summary>
		public bool CanCreate => m_globalState.CurrentlyOpenProject != null && m_exportService.CanMakeTemplate(m_globalState.CurrentlyOpenProject);
	}
}
