/*
 * Builds VendorDeviceNodeViewModel instances from a topology view model and a vendor node, passing
 * along the messenger, filtering, alarm, UI-thread and command-runner services captured at
 * construction, so every created view model shares them. Each created view model subscribes to its
 * node's FRNT mode changes, so the caller must Dispose it to drop that subscription.
 */
using GalaSoft.MvvmLight.Messaging;
using DorroZa.ApplicationServices.Alarms;
using DorroZa.ApplicationServices.Filtering;
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.PhysicalNetwork
{
	public class VendorDeviceNodeViewModelFactory : IVendorDeviceNodeViewModelFactory
	{
		private readonly IMessenger m_messenger;
		private readonly IFilteringModeService m_fileringModeService;
		private readonly IAlarmService m_alarmService;
		private readonly IUIThreadSynchronizer m_uiThreadSynchronizer;
		private readonly ICommandRunnerService m_commandRunnerService;

		public VendorDeviceNodeViewModelFactory( IMessenger messenger, IFilteringModeService fileringModeService, IAlarmService alarmService, IUIThreadSynchronizer uiThreadSynchronizer, ICommandRunnerService commandRunnerService )
		{
			m_messenger = messenger;
			m_fileringModeService = fileringModeService;
			m_alarmService = alarmService;
			m_uiThreadSynchronizer = uiThreadSynchronizer;
			m_commandRunnerService = commandRunnerService;
		}

		public IVendorDeviceNodeViewModel Create( IViewModel topologyViewModel, IVendorDeviceNode node )
		{
			return new VendorDeviceNodeViewModel( topologyViewModel, node, m_messenger, m_fileringModeService, m_alarmService, m_uiThreadSynchronizer, m_commandRunnerService );
		}
	}
}
