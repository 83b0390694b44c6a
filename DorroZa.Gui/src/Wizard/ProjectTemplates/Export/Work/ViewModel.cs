/*
 * Runs the asynchronous template export when the page appears and blocks navigation until it
 * finishes. It then stores the task and moves the wizard on.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using DorroZa.Models.ProjectTemplates;

namespace DorroZa.Gui.Wizard.ProjectTemplates.Export.Work
{
	public class ViewModel : PageViewModelBase
	{
		private readonly WorkFlowContext m_workFlowContext;
		private string status;
		public ViewModel(WorkFlowContext workFlowContext)
		{
			if (workFlowContext == null) throw new ArgumentNullException(nameof(workFlowContext));

			m_workFlowContext = workFlowContext;
		}
		public string Status
		{
			set
			{
				if (string.Equals(status, value, StringComparison.Ordinal)) return;
				status = value;
				RaisePropertyChanged(nameof(Status));
			}
			get => status;
		}
		public override void OnPageShown()
		{
			AllowStepPage = false;
			IsBusy = true;
			Status = "Exporting project...";

			// The continuation runs whether the export succeeded, failed or was cancelled. It
			// keeps the task itself rather than its value, so the result page surfaces any failure
			// when it reads Result. It is scheduled on the UI task scheduler, so the property
			// changes and StepPage run there.
			m_workFlowContext.ProjectTemplateExportService
				.MakeTemplateAsync(m_workFlowContext.GlobalState.CurrentlyOpenProject, m_workFlowContext.ScreenShotSource, CancellationToken.None)
				.ContinueWith((Task<IProjectTemplate> exportTask) =>
				{
					AllowStepPage = true;
					IsBusy = false;
					m_workFlowContext.ProjectTemplate = exportTask;
					m_workFlowContext.WorkFlow.StepPage();
				}, m_workFlowContext.UIThreadSynchronizer.UITaskScheduler);
		}
	}
}
