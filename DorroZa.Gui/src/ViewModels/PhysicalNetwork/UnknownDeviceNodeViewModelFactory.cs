/*
 * Builds UnknownDeviceNodeViewModel instances for a topology view model and a node, passing along
 * the messenger, filtering, command-runner and UI-thread services captured at construction, so
 * every created view model shares them. Its argument order differs from the vendor and OEM
 * factories, with the command runner placed before the UI-thread synchronizer.
 */
using GalaSoft.MvvmLight.Messaging;
using DorroZa.ApplicationServices.Filtering;
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.PhysicalNetwork
{
	public class UnknownDeviceNodeViewModelFactory : IUnknownDeviceNodeViewModelFactory
	{
		private readonly IMessenger m_messenger;
		private readonly IFilteringModeService m_fileringModeService;
		private readonly ICommandRunnerService m_commandRunnerService;
		private readonly IUIThreadSynchronizer m_uiThreadSynchronizer;

		public UnknownDeviceNodeViewModelFactory( IMessenger messenger, IFilteringModeService fileringModeService, ICommandRunnerService commandRunnerService, IUIThreadSynchronizer uiThreadSynchronizer )
		{
			m_messenger = messenger;
			m_fileringModeService = fileringModeService;
			m_commandRunnerService = commandRunnerService;
			m_uiThreadSynchronizer = uiThreadSynchronizer;
		}

		public IUnknownDeviceNodeViewModel Create( IViewModel topologyViewModel, IUnknownDeviceNode node )
		{
			return new UnknownDeviceNodeViewModel( topologyViewModel, node, m_messenger, m_fileringModeService, m_commandRunnerService, m_uiThreadSynchronizer );
		}
	}
}
