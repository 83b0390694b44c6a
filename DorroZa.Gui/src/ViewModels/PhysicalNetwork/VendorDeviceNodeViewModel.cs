/*
 * Exposes the vendor node's FRNT mode and raises its change notification whenever the model
 * reports a new mode. The model subscription is made in the constructor and removed in Dispose
 * before the base cleanup runs. A null mode on the model is reported as the enum's default value,
 * so bindings never see null.
 */
using GalaSoft.MvvmLight.Messaging;
using DorroZa.ApplicationServices.Alarms;
using DorroZa.ApplicationServices.Filtering;
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.PhysicalNetwork
{
	public class VendorDeviceNodeViewModel : KnownDeviceNodeViewModel, IVendorDeviceNodeViewModel
	{
		private readonly IVendorDeviceNode m_model;

		public VendorDeviceNodeViewModel( IViewModel viewModel, IVendorDeviceNode node, IMessenger messenger, IFilteringModeService filterModeService, IAlarmService alarmService, IUIThreadSynchronizer uiThreadSynchronizer, ICommandRunnerService commandRunnerService)
			: base( viewModel, node, messenger, filterModeService, alarmService, uiThreadSynchronizer, commandRunnerService )
		{
			m_model = node;
			m_model.FRNTModeChanged += ModelOnFRNTModeChanged;
		}

		public override void Dispose()
		{
			m_model.FRNTModeChanged -= ModelOnFRNTModeChanged;

			base.Dispose();
		}

		private void ModelOnFRNTModeChanged()
		{
			RaisePropertyChanged( () => FRNTMode );
		}

		public FrntMode FRNTMode => m_model.FRNTMode ?? default( FrntMode );
	}
}
