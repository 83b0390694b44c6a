/*
 * Collects device rows from the current network selection and runs one script on all of them
 * through the CLI service. A run marks every row busy, then hands the rows' models, the script and
 * the ordering flag to ExecuteScript. Per-device results come back through a callback that is
 * queued to the UI thread, clears that row's busy flag and stores its output. A continuation on
 * the UI scheduler then re-queries every command and IsBusy. Because IsBusy is derived from the
 * rows, any change of a row's busy state must be followed by UpdateCommands for the buttons to
 * follow.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using GalaSoft.MvvmLight.CommandWpf;
using log4net;
using DorroZa.ApplicationServices;
using DorroZa.ApplicationServices.Cli;
using DorroZa.Common;
using DorroZa.Models;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Cli
{
    /// <summary>
    /// Runs one script on a list of added devices. While any device is busy, the list and every
    /// command are locked.
    /// </summary>
    public class ViewModel : WeViewModelBase, IViewModel
    {
        /// <summary>
        /// Runs the script. The task it returns marks the end of a whole run, while per-device
        /// results arrive earlier through the callback.
        /// </summary>
        private readonly IService m_cliService;
        private readonly IGlobalState m_globalState;
        /// <summary>
        /// Rows highlighted in the view; read only by the remove-selected command.
        /// </summary>
        private ObservableCollection<IDeviceViewModel> m_selectedDevices;

        private readonly IDeviceViewModelFactory m_deviceViewModelFactory;
        private readonly ILog m_log;
        private readonly IUIThreadSynchronizer m_uiThreadSynchronizer;
        private readonly ISelectionService m_selectionService;

        private readonly RelayCommand m_addSelected;
        private readonly RelayCommand m_removeAll;
        private readonly RelayCommand m_run;
        private readonly RelayCommand m_removeSelected;
        /// <summary>
        /// Null until first set; CanRun treats null, empty and whitespace-only scripts alike and
        /// keeps Run disabled.
        /// </summary>
        private string m_script;
        private readonly IDialogService m_dialogService;
        private IDeviceViewModel m_selectedDevice;
        private bool m_executeInTopologyOrder;

        public ViewModel
        (
            IDeviceViewModelFactory deviceViewModelFactory,
            ILog log,
            IUIThreadSynchronizer uiThreadSynchronizer,
            ISelectionService selectionService,
            IDialogService dialogService,
            IService cliService,
            IGlobalState globalState
        )
        {
            if (deviceViewModelFactory == null) throw new ArgumentNullException("deviceViewModelFactory");
            if (log == null) throw new ArgumentNullException("log");
            if (uiThreadSynchronizer == null) throw new ArgumentNullException("uiThreadSynchronizer");
            if (selectionService == null) throw new ArgumentNullException("selectionService");
            if (dialogService == null) throw new ArgumentNullException("dialogService");
            if (cliService == null) throw new ArgumentNullException("cliService");
            if (globalState == null) throw new ArgumentNullException("globalState");

            m_deviceViewModelFactory = deviceViewModelFactory;
            m_log = log;
            m_uiThreadSynchronizer = uiThreadSynchronizer;
            m_selectionService = selectionService;
            m_dialogService = dialogService;
            m_cliService = cliService;
            m_globalState = globalState;

            m_deviceViewModelFactory = deviceViewModelFactory;
            // Starts empty rather than null, so CanRemoveSelected can call Any before anything
            // replaces the collection.
            SelectedDevices = new ObservableCollection<IDeviceViewModel>();
            Devices = new System.Collections.ObjectModel.ObservableCollection<IDeviceViewModel>();
            // HasDevices is computed from the list, so it has to be re-raised on every change to
            // it.
            Devices.CollectionChanged += (sender, args) => RaisePropertyChanged(() => HasDevices);
            m_addSelected = new RelayCommand(DoAddSelected, CanAddSelected);
            m_removeAll = new RelayCommand(DoRemoveAll, CanRemoveAll);
            m_run = new RelayCommand(DoRun, CanRun);
            m_removeSelected = new RelayCommand(DoRemoveSelected, CanRemoveSelected);
            // Assigned through the property: the field starts false, so this raises the change and
            // bindings see true from the start.
            ExecuteInTopologyOrder = true;
        }
        public System.Collections.ObjectModel.ObservableCollection<IDeviceViewModel> Devices { get; }

        public System.Collections.ObjectModel.ObservableCollection<IDeviceViewModel> SelectedDevices
        {
            set
            {
                // ObservableCollection does not override Equals, so this is a reference check; a
                // new instance with the same items still counts as a change.
                if (Equals(m_selectedDevices, value))
                    return;

                m_selectedDevices = value;
                RaisePropertyChanged("SelectedDevices");
            }
            get
            {
                return m_selectedDevices;
            }
        }

        public string Script
        {
            set
            {
                // Ordinal comparison, so an edit that changes only letter case is still stored and
                // raised.
                if (string.Equals(m_script, value, StringComparison.Ordinal)) return;
                m_script = value;
                RaisePropertyChanged("Script");
            }
            get
            {
                return m_script;
            }
        }

        public IDeviceViewModel SelectedDevice
        {
            set
            {
                if (Equals(m_selectedDevice, value))
                    return;

                m_selectedDevice = value;
                RaisePropertyChanged("SelectedDevice");
            }
            get
            {
                return m_selectedDevice;
            }
        }

        public bool ExecuteInTopologyOrder
        {
            get
            {
                return m_executeInTopologyOrder;
            }
            set
            {
                if (m_executeInTopologyOrder == value)
                    return;

                m_executeInTopologyOrder = value;
                RaisePropertyChanged("ExecuteInTopologyOrder");
            }
        }

        public System.Windows.Input.ICommand AddSelected => m_addSelected;

        /// <summary>
        /// Only the currently selected nodes that are not already in the list, compared by
        /// reference, so a device is never added twice.
        /// </summary>
        private IEnumerable<IVendorDeviceNode> AddableDevices => m_selectionService.SelectedNetworkNodesAs<IVendorDeviceNode>().Where(d => Devices.All(vm => vm.Model != d));

        private void DoAddSelected()
        {
            // The filter is re-evaluated for each node against the growing list, so a node that
            // appears twice in the selection is added once: the first pass adds it, and the second
            // finds it already in Devices.
            foreach (var device in AddableDevices)
            {
                var viewModel = m_deviceViewModelFactory.Create(device);
                Devices.Add(viewModel);
            }
        }

        private bool CanAddSelected()
        {
            // Enumerates the current selection on every query, so the result follows selection
            // changes only when CanExecute is queried again.
            return !IsBusy && AddableDevices.Any();
        }

        public System.Windows.Input.ICommand RemoveAll => m_removeAll;

        private void DoRemoveAll()
        {
            // Clear raises a reset, and the CollectionChanged handler re-raises HasDevices for it.
            Devices.Clear();
        }

        private bool CanRemoveAll()
        {
            return Devices.Any() && !IsBusy;
        }

        /// <summary>
        /// Busy while any device is still running. This drives the CanExecute of every command.
        /// </summary>
        public bool IsBusy => Devices.Any(d => d.IsBusy);

        public bool HasDevices => Devices.Any();

        /// <summary>
        /// RelayCommand does not re-query on its own here, so every change of the busy state must
        /// call this.
        /// </summary>
        private void UpdateCommands()
        {
            // All four commands depend on IsBusy, so each one is asked to re-query, not only the
            // one that was used.
            m_removeAll.RaiseCanExecuteChanged();
            m_run.RaiseCanExecuteChanged();
            m_addSelected.RaiseCanExecuteChanged();
            m_removeSelected.RaiseCanExecuteChanged();
        }
        

        public System.Windows.Input.ICommand Run => m_run;

        private bool DorroZaPositionIsKnown
        {
            get
            {
                // True when the open project's physical network contains at least one
                // IDorroZaConnection; a single one is enough.
                return m_globalState.CurrentlyOpenProject.PhysicalNetwork.Connections.OfType<IDorroZaConnection>().Any();
            }
        }

        private void DoRun()
        {
            // Topology order needs to know where the program attaches to the network. A single
            // device needs no ordering, so it is not blocked.
            if (Devices.Count > 1 && !DorroZaPositionIsKnown && ExecuteInTopologyOrder)
            {
                // Refuses to start before any confirmation is asked, so nothing is marked busy.
                // Example: two rows, no such connection and ordering on give this error; turning
                // ordering off or keeping one row skips it.
                m_dialogService.MessageBox("It is not known where DorroZa connects to your network. Either wait for DorroZa to discover the connection, or add the connection manually.", "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                return;
            }

            // No is the default button, and any answer other than Yes cancels the run.
            var result = m_dialogService.MessageBox("Do you want to execute this script on added devices?", "Warning", MessageBoxButton.YesNo, MessageBoxResult.No, MessageBoxImage.Warning);

            if (result != MessageBoxResult.Yes)
                return;

            // Everything is marked busy before starting, which disables the commands until the run
            // completes.
            Devices.ForEach(deviceViewModel => deviceViewModel.IsBusy = true);
            // CanExecute is refreshed only after every row is busy, so all commands read IsBusy as
            // true.
            UpdateCommands();
            RaisePropertyChanged(() => IsBusy);

            // Keyed by the model, so each per-device callback can find its row. The list was
            // checked for duplicates when devices were added, so no key repeats.
            var devices = Devices.ToDictionary(dvm => dvm.Model, dvm => dvm);

            // The service is called only after the confirmation and the busy marking, and receives
            // the models as the keys of the lookup above.
            m_cliService.ExecuteScript
            (
                m_globalState.CurrentlyOpenProject.PhysicalNetwork, 
                devices.Keys, 
                Script, 
                ExecuteInTopologyOrder, 
                (node, output) => m_uiThreadSynchronizer.CallAsync(() =>
                {
                    devices[node].IsBusy = false;
                    devices[node].LastOutput = output;
                }, false)
            ).ContinueWith((t) =>
            {
                // On a fault, callbacks for some devices may not have run, so every row is
                // released here. On success, the rows rely on their own callbacks to clear busy.
                if (t.IsFaulted)
                {
                    m_log.Error("Script execution failed.", t.Exception);
                    foreach (var deviceViewModel in devices.Values)
                        deviceViewModel.IsBusy = false;
                    m_dialogService.MessageBox("Script execution failed: " + t.Exception.GetBaseException().Message, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
                }
                // Runs on the UI scheduler for both outcomes, so the buttons come back once the
                // whole run is over.
                UpdateCommands();
                RaisePropertyChanged(() => IsBusy);
            }, m_uiThreadSynchronizer.UITaskScheduler);
        }

        private bool CanRun()
        {
            return !string.IsNullOrWhiteSpace(Script) && Devices.Any() && !IsBusy;
        }

        public System.Windows.Input.ICommand RemoveSelected => m_removeSelected;

        private bool CanRemoveSelected()
        {
            return SelectedDevices.Any() && !IsBusy;
        }

        private void DoRemoveSelected()
        {
            // The loop runs backwards so that RemoveAt does not shift the indexes still to be
            // visited.
            for (int i = Devices.Count - 1; i >= 0; i--)
            {
                var deviceVm = Devices[i];

                // Contains uses the rows' Equals, so any row in Devices that equals a selected one
                // is removed.
                if (!SelectedDevices.Contains(deviceVm))
                    continue;

                Devices.RemoveAt(i);
            }
        }
    }
}
