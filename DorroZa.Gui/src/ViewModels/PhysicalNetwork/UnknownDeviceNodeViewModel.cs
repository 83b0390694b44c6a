/*
 * Listens on the messenger for clipart updates and refreshes every bound property when an update
 * names this view model's own node. Updates for other nodes are ignored, and all other behaviour
 * comes from DeviceNodeViewModel.
 */
using GalaSoft.MvvmLight.Messaging;
using DorroZa.ApplicationServices.Clipart;
using DorroZa.ApplicationServices.Filtering;
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.PhysicalNetwork
{
	public class UnknownDeviceNodeViewModel : DeviceNodeViewModel, IUnknownDeviceNodeViewModel
	{
		private readonly IUnknownDeviceNode m_model;

		public UnknownDeviceNodeViewModel(IViewModel viewModel, IUnknownDeviceNode node, IMessenger messenger, IFilteringModeService filterModeService, ICommandRunnerService commandRunnerService, IUIThreadSynchronizer uiThreadSynchronizer)
			: base( viewModel, node, messenger, filterModeService, commandRunnerService, uiThreadSynchronizer )
		{
			m_model = node;
			messenger.Register<ClipartUpdatedMessage>( this, OnClipartSet );
		}

		private void OnClipartSet( ClipartUpdatedMessage obj )
		{
			if ( obj.Node == m_model )
				RaiseAllPropertiesChanged();
		}
	}
}
