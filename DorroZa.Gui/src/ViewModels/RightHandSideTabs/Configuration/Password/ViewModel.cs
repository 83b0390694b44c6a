/*
 * Backs a tab for setting passwords on a chosen list of devices. Devices enter the list from the
 * current network selection, filtered to vendor device nodes that support password editing, and
 * the list empties when another project is opened. Passwords can be set on each device or copied
 * to all of them from FillPassword. Apply sends the changed, valid passwords to the password
 * service and reports the outcome in a message box on the UI thread, while selection, list and
 * per-device password changes refresh which commands are available.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using System.Windows.Input;
using ICommand = System.Windows.Input.ICommand;
using GalaSoft.MvvmLight.CommandWpf;
using JetBrains.Annotations;
using VendorBranding;
using DorroZa.ApplicationServices;
using DorroZa.ApplicationServices.Password;
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Password
{
	public class ViewModel : ValidatingViewModelBase, IViewModel
	{
		private readonly ObservableCollection<IDevice> m_devices
			= new ObservableCollection<IDevice>();

		private readonly ISelectionService m_selectionService;
		private readonly IDeviceFactory m_deviceFactory;
		private readonly IPasswordEvaluator m_passwordEvaluator;
		private readonly IDialogService m_dialogService;
		private readonly IUIThreadSynchronizer m_uiThreadSynchronizer;
		private readonly IVendor m_vendor;
		private readonly IDeviceDescriptionFactory m_deviceDescriptionFactory;
		private readonly IService m_passwordService;

		public ViewModel([NotNull] ISelectionService selectionService,
		                 [NotNull] IDeviceFactory deviceFactory, [NotNull] IPasswordEvaluator passwordEvaluator,
		                 [NotNull] IDialogService dialogService, [NotNull] IUIThreadSynchronizer uiThreadSynchronizer,
		                 [NotNull] IGlobalState globalState, [NotNull] IVendor vendor, [NotNull] IDeviceDescriptionFactory deviceDescriptionFactory, [NotNull] IService passwordService)
		{
			if (selectionService == null)
				throw new ArgumentNullException(nameof(selectionService));
			if (deviceFactory == null)
				throw new ArgumentNullException(nameof(deviceFactory));
			if (passwordEvaluator == null)
				throw new ArgumentNullException(nameof(passwordEvaluator));
			if (dialogService == null)
				throw new ArgumentNullException(nameof(dialogService));
			if (uiThreadSynchronizer == null)
				throw new ArgumentNullException(nameof(uiThreadSynchronizer));
			if (globalState == null)
				throw new ArgumentNullException(nameof(globalState));
			if (vendor == null)
				throw new ArgumentNullException(nameof(vendor));
			if (deviceDescriptionFactory == null) throw new ArgumentNullException(nameof(deviceDescriptionFactory));
			if (passwordService == null) throw new ArgumentNullException(nameof(passwordService));

			m_selectionService = selectionService;
			m_deviceFactory = deviceFactory;
			m_passwordEvaluator = passwordEvaluator;
			m_dialogService = dialogService;
			m_uiThreadSynchronizer = uiThreadSynchronizer;
			m_vendor = vendor;
			m_deviceDescriptionFactory = deviceDescriptionFactory;
			m_passwordService = passwordService;

			// Listed devices belong to one project, so switching projects empties the list.
			globalState.CurrentlyOpenProjectChanged += project => m_devices.Clear();

			var addSelectedCommand = new RelayCommand(DoAddSelected, CanAddSelected);
			AddSelected = addSelectedCommand;

			RemoveAll = new RelayCommand(DoRemoveAll, CanRemoveAll);
			var applyCommand = new RelayCommand(DoApply, CanApply);
			Apply = applyCommand;

			var removeDeviceCommand = new RelayCommand(DoRemoveDevice, CanRemoveDevice);
			RemoveDevice = removeDeviceCommand;

			Fill = new RelayCommand(DoFill, CanFill);

			// Whether adding is possible depends on the network selection, so it is re-queried
			// whenever the selection changes.
			m_selectionService.SelectedNetworkNodesChanged += _ => { addSelectedCommand.RaiseCanExecuteChanged(); };
			// Each newly added device notifies Apply when its password changes, because Apply is
			// available only while some device holds a changed, valid password.
			m_devices.CollectionChanged += (sender, args) =>
			                               {
				                               removeDeviceCommand.RaiseCanExecuteChanged();
				                               if (args.NewItems != null)
				                               {
					                               foreach (IDevice model in args.NewItems)
					                               {
						                               model.PasswordChanged += () => applyCommand.RaiseCanExecuteChanged();
					                               }
				                               }
			                               };
		}

		/// <summary>
		/// A lazy query: the selection is re-read and the already-listed check re-evaluated on
		/// every enumeration, with devices matched by model reference.
		/// </summary>
		private IEnumerable<IVendorDeviceNode> AddableDevices
		{
			get
			{
				return m_selectionService.SelectedNetworkNodesAsArrayOf<INetworkNode>()
				                         .OfType<IVendorDeviceNode>()
				                         .Where(d => m_vendor.Devices.Capabilities.SupportsPasswordEditing(m_deviceDescriptionFactory.Create(d)))
				                         .Where(d => m_devices.All(vm => vm.Model != d));
			}
		}

		/// <summary>
		/// Because the not-yet-listed filter runs lazily per item, a node that appears twice in the
		/// selection is added only once; its second occurrence already finds the first in the list.
		/// </summary>
		private void DoAddSelected()
		{
			foreach (IVendorDeviceNode deviceNode in AddableDevices)
				m_devices.Add(m_deviceFactory.Create(deviceNode));
		}

		private bool CanAddSelected()
		{
			return AddableDevices.Any(d => m_devices.All(vm => vm.Model != d));
		}

		private void DoRemoveAll()
		{
			m_devices.Clear();
		}

		private bool CanRemoveAll()
		{
			return m_devices.Any();
		}

		/// <summary>
		/// Only devices whose password was changed and passes validation are sent on Apply.
		/// </summary>
		private IEnumerable<IDevice> ApplicableDevices => m_devices.Where(d => d.IsDirty && d.IsValidPassword);

		/// <summary>
		/// IsBusy blocks a second Apply until the service task finishes. The continuation runs on
		/// the UI task scheduler, so IsBusy and the message box are updated on the UI thread, and a
		/// false result means at least one device failed.
		/// </summary>
		private void DoApply()
		{
			IsBusy = true;
			m_passwordService.SetPasswords(ApplicableDevices.Select(d => new DevicePassword(d.Model, d.Password)))
				.ContinueWith(t =>
				              {
					              IsBusy = false;
					              if (!t.Result)
					              {
						              m_dialogService.MessageBox(
							              "At least one device failed to change password. See status column in the device list.", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
					              }
					              else
					              {
						              m_dialogService.MessageBox(
							              "All passwords in project has been updated. It is recommended that you now save the project!", "Information", MessageBoxButton.OK, MessageBoxImage.Exclamation);
					              }
				              },
				              m_uiThreadSynchronizer.UITaskScheduler);
		}

		private bool CanApply()
		{
			return !IsBusy && ApplicableDevices.Any();
		}

		/// <summary>
		/// Iterates a snapshot so the loop stays valid if the selection collection changes while
		/// devices leave the list.
		/// </summary>
		private void DoRemoveDevice()
		{
			foreach (IDevice device in SelectedDevices.ToArray())
				m_devices.Remove(device);
		}

		/// <summary>
		/// The setter allows SelectedDevices to become null, hence the null check.
		/// </summary>
		private bool CanRemoveDevice()
		{
			return SelectedDevices != null && SelectedDevices.Any();
		}

		public ObservableCollection<IDevice> Devices => m_devices;

		private ObservableCollection<IDevice> _selectedDevices = new ObservableCollection<IDevice>();

		public ObservableCollection<IDevice> SelectedDevices
		{
			get => _selectedDevices;
			set
			{
				if (Equals(_selectedDevices, value)) return;
				_selectedDevices = value;
				RaisePropertyChanged(nameof(SelectedDevices));
			}
		}

		private bool _isBusy;

		public bool IsBusy
		{
			get => _isBusy;
			private set
			{
				if (_isBusy == value) return;
				_isBusy = value;
				RaisePropertyChanged(nameof(IsBusy));
			}
		}

		public ICommand AddSelected { get; }

		public ICommand RemoveAll { get; }

		public ICommand Apply { get; }

		public ICommand RemoveDevice { get; }

		private string _fillPassword;

		/// <summary>
		/// FillPasswordStrength is computed from FillPassword, so both notifications are raised;
		/// the ordinal comparison suppresses notification only for an identical string.
		/// </summary>
		public string FillPassword
		{
			get => _fillPassword;
			set
			{
				if (string.Equals(_fillPassword, value, StringComparison.Ordinal)) return;
				_fillPassword = value;
				RaisePropertyChanged(nameof(FillPasswordStrength));
				RaisePropertyChanged(nameof(FillPassword));
			}
		}

		public PasswordStrength FillPasswordStrength => m_passwordEvaluator.Examine(FillPassword);

		public ICommand Fill { get; }

		/// <summary>
		/// Overwrites every listed device's password, including devices that already had one.
		/// </summary>
		private void DoFill()
		{
			foreach (IDevice deviceViewModel in Devices)
			{
				deviceViewModel.Password = FillPassword;
			}
		}

		private bool CanFill()
		{
			return !string.IsNullOrEmpty(FillPassword);
		}

		/// <summary>
		/// Matches CanFill: an empty fill password is reported as a validation error.
		/// </summary>
		protected override void InitalizeValidationRules(IValidationRuleRegistrar registrar)
		{
			registrar.AddRule(() => FillPassword, ValidateFillPassword);
		}

		private string ValidateFillPassword(string arg)
		{
			if (string.IsNullOrEmpty(arg)) return "Passwords must not be empty.";
			return null;
		}
	}
}
