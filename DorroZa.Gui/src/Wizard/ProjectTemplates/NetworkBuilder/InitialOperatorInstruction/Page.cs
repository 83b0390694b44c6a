/*
 * Builds the network builder's initial instruction page, creating its ViewModel from the shared
 * WorkFlowContext and a View whose DataContext is that ViewModel.
 */
using System;
using System.Windows.Controls;

namespace DorroZa.Gui.Wizard.ProjectTemplates.NetworkBuilder.InitialOperatorInstruction
{
	public class Page : PageBase
	{
		public Page(WorkFlowContext workFlowContext)
		{
			if (workFlowContext == null) throw new ArgumentNullException(nameof(workFlowContext));

			var viewModel = new ViewModel(workFlowContext);
			ViewModel = viewModel;
			View = new View { DataContext = viewModel };
		}

		public override UserControl View { get; }

		public override IPageViewModel ViewModel { get; }
	}
}
