/*
 * Adds no behaviour of its own: the constructor passes every service straight to
 * KnownDeviceNodeViewModel, so an OEM device node acts as a known device node while also
 * implementing IOemDeviceNodeViewModel.
 */
using GalaSoft.MvvmLight.Messaging;
using DorroZa.ApplicationServices.Alarms;
using DorroZa.ApplicationServices.Filtering;
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.PhysicalNetwork
{
	public class OemDeviceNodeViewModel : KnownDeviceNodeViewModel, IOemDeviceNodeViewModel
	{
		public OemDeviceNodeViewModel(IViewModel viewModel, IOemDeviceNode node, IMessenger messenger, IFilteringModeService filterModeService, IAlarmService alarmService, IUIThreadSynchronizer uiThreadSynchronizer, ICommandRunnerService commandRunnerService)
			: base( viewModel, node, messenger, filterModeService, alarmService, uiThreadSynchronizer, commandRunnerService )
		{
		}
	}
}
