/*
 * Saves the exported template when the final page appears, and reports either success or the
 * failure message through Status.
 */
using System;
using DorroZa.Common;

namespace DorroZa.Gui.Wizard.ProjectTemplates.Export.Result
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
			get => status;
			set
			{
				if (string.Equals(status, value, StringComparison.Ordinal)) return;
				status = value;
				RaisePropertyChanged(nameof(Status));
			}
		}
		public override void OnPageShown()
		{
			try
			{
				// Reading ProjectTemplate.Result rethrows an export failure as an
				// AggregateException, so a failed export also ends in the catch. The password is
				// passed only when ShouldPasswordProtectFile is set, and null otherwise.
				m_workFlowContext.ProjectTemplateDataAccessService.Save(m_workFlowContext.Path, m_workFlowContext.ProjectTemplate.Result, m_workFlowContext.ShouldPasswordProtectFile ? m_workFlowContext.Password : null);
				Status = $"Status: Success";
			}
			catch (Exception error)
			{
				Status = $"Status: {error.UnpackSingleAggregatedOrSelf().Message}";
			}
		}
	}
}
