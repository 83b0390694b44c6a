/*
 * Shows the operator any final instructions produced by the network build. When the page is left,
 * it asks the SNMP service to refresh the built project's physical network.
 */
using System;
using System.Linq;

namespace DorroZa.Gui.Wizard.ProjectTemplates.NetworkBuilder.FinalOperatorInstruction
{
	public class ViewModel : PageViewModelBase
	{
		private readonly WorkFlowContext m_workFlowContext;

		public ViewModel(WorkFlowContext workFlowContext)
		{
			if (workFlowContext == null) throw new ArgumentNullException(nameof(workFlowContext));

			m_workFlowContext = workFlowContext;
		}
		private string status;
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
			// When the build failed or produced no instructions, the page advances itself at once
			// and nothing is shown.
			if (m_workFlowContext.Results.Exception != null || !m_workFlowContext.Results.Result.FinalOperatorInstructions.Any())
			{
				m_workFlowContext.WorkFlow.StepPage();
			}
			else
			{
				// Duplicate messages are dropped and each remaining one becomes a bullet line. For
				// example, messages A, B, A give "Instructions:" followed by the lines " ● A" and
				// " ● B".
				var instructions = "\r\n ● " + string.Join("\r\n ● ", m_workFlowContext.Results.Result.FinalOperatorInstructions.Select(r => r.Message).Distinct());
				Status = $"Instructions:{instructions}";
				AllowStepPage = true;
			}
		}

		public override void OnPageHidden()
		{
			if (m_workFlowContext.Results.Exception == null)
				m_workFlowContext.SnmpService.Refresh(m_workFlowContext.Results.Result.Project.PhysicalNetwork, System.Threading.CancellationToken.None);
		}
	}
}
