/*
 * Builds OemDeviceNodeViewModel instances from the messenger, filtering, alarm, UI-thread and
 * command-runner services it is given at construction. Callers supply only the owning topology
 * view model and the node. Each Create call returns a new view model, and every view model it
 * builds shares those same service instances.
 */
using GalaSoft.MvvmLight.Messaging;
using DorroZa.ApplicationServices.Alarms;
using DorroZa.ApplicationServices.Filtering;
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.PhysicalNetwork
{
	public class OemDeviceNodeViewModelFactory : IOemDeviceNodeViewModelFactory
	{
		private readonly IMessenger m_messenger;
		private readonly IFilteringModeService m_fileringModeService;
		private readonly IAlarmService m_alarmService;
		private readonly IUIThreadSynchronizer m_uiThreadSynchronizer;
		private readonly ICommandRunnerService m_commandRunnerService;

		public OemDeviceNodeViewModelFactory( IMessenger messenger, IFilteringModeService fileringModeService, IAlarmService alarmService, IUIThreadSynchronizer uiThreadSynchronizer, ICommandRunnerService commandRunnerService )
		{
			m_messenger = messenger;
			m_fileringModeService = fileringModeService;
			m_alarmService = alarmService;
			m_uiThreadSynchronizer = uiThreadSynchronizer;
			m_commandRunnerService = commandRunnerService;
		}

		public IOemDeviceNodeViewModel Create( IViewModel topologyViewModel, IOemDeviceNode node )
		{
			return new OemDeviceNodeViewModel( topologyViewModel, node, m_messenger, m_fileringModeService, m_alarmService, m_uiThreadSynchronizer, m_commandRunnerService );
		}
	}
}
