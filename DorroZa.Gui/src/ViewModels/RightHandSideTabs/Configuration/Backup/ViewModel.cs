/*
 * Keeps a shared device list of nodes eligible for backup and sends all listed models to the
 * backup service in one call. The list is emptied at construction and again whenever the open
 * project changes. Adding is delegated to ListVM together with an eligibility predicate. A running
 * flag, set by DoBackup and cleared by a continuation on the UI scheduler, keeps Backup disabled
 * while a backup is in progress.
 */
using System;
using System.Linq;
using System.Windows.Input;
using ICommand = System.Windows.Input.ICommand;
using GalaSoft.MvvmLight.CommandWpf;
using log4net;
using VendorBranding;
using DorroZa.ApplicationServices;
using DorroZa.ApplicationServices.Backup;
using DorroZa.Common;
using DorroZa.Gui.ViewModels.Common;
using DorroZa.Models;
using DorroZa.Models.PhysicalNetwork;


namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Backup
{
    /// <summary>
    /// Panel that collects devices supporting backup into a shared list and backs all of them up in
    /// one call.
    /// </summary>
    public class ViewModel : WeViewModelBase, IViewModel
    {
        private readonly ILog m_log;
        private readonly IService m_backupService;
        /// <summary>
        /// Used with m_deviceDescriptionFactory only by AddSelectedPredicate, to ask whether a node
        /// supports backup.
        /// </summary>
        private readonly IVendor m_vendor;
        private readonly IDeviceDescriptionFactory m_deviceDescriptionFactory;
        private readonly RelayCommand m_backup;
        private readonly IUIThreadSynchronizer m_uiThreadSynchronizer;

        /// <param name="listViewModel">contains the Devices to be backed up</param>
        public ViewModel(ISortableDeviceListViewModel listViewModel, IGlobalState globalState, ILog log, IService backupService, IVendor vendor, IDeviceDescriptionFactory deviceDescriptionFactory, IUIThreadSynchronizer uiThreadSynchronizer)
        {
            if (listViewModel == null) throw new ArgumentNullException("listViewModel");
            if (globalState == null) throw new ArgumentNullException("globalState");
            if (log == null) throw new ArgumentNullException("log");
            if (backupService == null) throw new ArgumentNullException("backupService");
            if (vendor == null) throw new ArgumentNullException("vendor");
            if (deviceDescriptionFactory == null) throw new ArgumentNullException("deviceDescriptionFactory");
            if (uiThreadSynchronizer == null) throw new ArgumentNullException("uiThreadSynchronizer");

            m_log = log;
            m_backupService = backupService;
            m_vendor = vendor;
            m_deviceDescriptionFactory = deviceDescriptionFactory;
            m_uiThreadSynchronizer = uiThreadSynchronizer;

            ListVM = listViewModel;

            // Each project switch empties the list through HookNetworkChanges.
            globalState.CurrentlyOpenProjectChanged += OnProjectChanged;

            // Empties ListVM at once, since the list object is passed in and may already hold
            // devices.
            HookNetworkChanges();

            m_backup = new RelayCommand(DoBackup, CanBackup);
        }

        /// <summary>
        /// Clears the shared list so that devices from the previous project are not carried over.
        /// </summary>
        private void HookNetworkChanges()
        {
            ListVM.RemoveAll();
        }

        private void OnProjectChanged(IProject project)
        {
            HookNetworkChanges();
        }

        public ISortableDeviceListViewModel ListVM { get; private set; }

        public ICommand Backup { get { return m_backup; } }

        private void DoBackup()
        {
            // A null or empty list makes this a no-op and leaves the running flag untouched.
            if (ListVM.Devices != null && ListVM.Devices.Count > 0)
            {
                try
                {
                    // Set before the call so that CanBackup turns false while the backup runs.
                    m_isBackupRunning = true;
                    // Select is lazy, so the models are read from the list only when the service
                    // enumerates them. CancellationToken.None means the backup cannot be cancelled
                    // from here.
                    m_backupService.Backup(ListVM.Devices.Select(n => n.Model), System.Threading.CancellationToken.None)
                        .ContinueWith(t =>
                        {
                            // The continuation runs on any outcome, whether completed, faulted or
                            // canceled, so the flag is cleared once the task ends.
                            m_isBackupRunning = false;
                            m_backup.RaiseCanExecuteChanged();
                        }, m_uiThreadSynchronizer.UITaskScheduler);
                }
                catch (Exception e)
                {
                    // Only exceptions thrown while starting the call land here; a failure of the
                    // returned task goes through the continuation instead.
                    m_log.Error("Executing command", e);
                    m_isBackupRunning = false;
                    m_backup.RaiseCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// Read by CanBackup. Only DoBackup sets it, and either the task's continuation or a
        /// synchronous throw clears it.
        /// </summary>
        private bool m_isBackupRunning;

        private bool CanBackup()
        {
            return !m_isBackupRunning && ListVM.Devices != null && ListVM.Devices.Count > 0;
        }

        public ICommand AddSelected
        {
            get { return new RelayCommand(DoAddSelected, CanAddSelected); }
        }

        private void DoAddSelected()
        {
            ListVM.AddSelectedNodesToSelection(AddSelectedPredicate);
        }

        private bool CanAddSelected()
        {
            return ListVM.CanAddSelectedNodesToSelection(AddSelectedPredicate);
        }

        /// <summary>
        /// The already added list is not consulted here; ListVM receives only the eligibility rule,
        /// which excludes nodes with an IP conflict and devices without backup support.
        /// </summary>
        private bool AddSelectedPredicate(System.Collections.Generic.IEnumerable<IDeviceViewModel> alreadyAdded, IKnownDeviceNode node)
        {
            // A device description is created for each node on every check, so this work repeats
            // on each CanExecute query.
            return !node.IpConflict && m_vendor.Devices.Capabilities.SupportsBackup(m_deviceDescriptionFactory.Create(node));
        }

        public ICommand RemoveAll
        {
            get { return new RelayCommand(DoRemoveAll, CanRemoveAll); }
        }

        private void DoRemoveAll()
        {
            ListVM.RemoveAll();
        }

        private bool CanRemoveAll()
        {
            // Null and empty lists both disable Remove All.
            return ListVM.Devices != null && ListVM.Devices.Count > 0;
        }
    }
}
