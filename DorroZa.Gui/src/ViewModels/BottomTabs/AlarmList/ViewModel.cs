/*
 * Backs the alarm list tab by mirroring the alarm service into view models for the open project,
 * and shows either the full list or a filtered one. A project change clears both lists. A non-null
 * project then reloads from a service snapshot and attaches the service event handlers once, while
 * a null project detaches them. Service adds, removes and reloads are applied to the lists on the
 * UI thread. The filtered list is rebuilt whenever the filter expression or the search text
 * changes, and Alarms switches lists by ThereAreConstraints. Commands acknowledge, export,
 * deactivate or delete alarms, asking the user through the dialog service first.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using ICommand = System.Windows.Input.ICommand;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using JetBrains.Annotations;
using DorroZa.Common;
using DorroZa.Gui.Messages;
using DorroZa.Models.PhysicalNetwork;
using System.Collections.ObjectModel;
using DorroZa.ApplicationServices;
using DorroZa.ApplicationServices.Alarms;
using DorroZa.Models;
using DorroZa.Services;
using DorroZa.ApplicationServices.Filtering;

namespace DorroZa.Gui.ViewModels.BottomTabs.AlarmList
{
    public class ViewModel : WeViewModelBase, IViewModel
    {
        /// <summary>
        /// All nine dependencies are required, and a null one throws ArgumentNullException. A
        /// project that is already open is loaded at once; later project and filter changes arrive
        /// through the events subscribed here.
        /// </summary>
        public ViewModel(IGlobalState globalState, IMessenger messenger, IDialogService dialogService, IAlarmService alarmService, ICsvIo csvIo, IUIThreadSynchronizer uiThreadSynchronizer, IFilteringModeService filteringModeService, IAlarmRepository alarmRepository, ITimeProvider timeProvider)
        {
            if (globalState == null) throw new ArgumentNullException("globalState");
            if (messenger == null) throw new ArgumentNullException("messenger");
            if (dialogService == null) throw new ArgumentNullException("dialogService");
            if (alarmService == null) throw new ArgumentNullException("alarmService");
            if (csvIo == null) throw new ArgumentNullException("csvIo");
            if (uiThreadSynchronizer == null) throw new ArgumentNullException("uiThreadSynchronizer");
            if (filteringModeService == null) throw new ArgumentNullException("filteringModeService");
            if (alarmRepository == null) throw new ArgumentNullException("alarmRepository");
            if (timeProvider == null) throw new ArgumentNullException("timeProvider");

            m_messenger = messenger;
            m_dialogService = dialogService;
            this.m_alarmService = alarmService;
            m_csvIo = csvIo;
            m_uiThreadSynchronizer = uiThreadSynchronizer;
            m_filteringModeService = filteringModeService;
            m_alarmRepository = alarmRepository;
            m_timeProvider = timeProvider;

            globalState.CurrentlyOpenProjectChanged += OnProjectChanged;
            if(globalState.CurrentlyOpenProject != null) InitializeAlarmViewModels(globalState.CurrentlyOpenProject);
            m_filteringModeService.CurrentFilterExpressionChanged += OnCurrentFilterExpressionChanged;
        }
        
        /// <summary>
        /// Does nothing if project is already the current one. Freeze is paired with Thaw in
        /// finally, so Thaw runs even if loading throws. This method only appends to
        /// m_alarmViewModels, so callers must clear the lists first, as OnProjectChanged does.
        /// </summary>
        private void InitializeAlarmViewModels(IProject project)
        {
            if (project == m_project)
                return;

            m_alarmService.Freeze();
            try
            {
                if (project != null)
                {
                    // m_listeningToService keeps the three handlers from being attached twice when
                    // one project replaces another.
                    if (!m_listeningToService)
                    {
                        m_alarmService.AlarmAdded += OnAlarmAdded;
                        m_alarmService.AlarmRemoved += OnAlarmRemoved;
                        m_alarmService.Reloaded += OnServiceReloaded;
                        m_listeningToService = true;
                    }

                    //load new project
                    foreach (var alarm in m_alarmService.GetAlarmsSnapshot())
                    {
                        // FindByIp may find no node, and FirstOrDefault then passes null;
                        // IsIncludedInFilter treats such alarms as always included.
                        m_alarmViewModels.Add(new AlarmViewModel(project.PhysicalNetwork.FindByIp(alarm.DeviceAddress).FirstOrDefault(), alarm, m_uiThreadSynchronizer));
                    }
                    UpdateFilteredAlarmViewModels();
                }
                else
                {
                    if (m_listeningToService)
                    {
                        m_alarmService.AlarmAdded -= OnAlarmAdded;
                        m_alarmService.AlarmRemoved -= OnAlarmRemoved;
                        m_alarmService.Reloaded -= OnServiceReloaded;

                        m_listeningToService = false;
                    }
                }

                // m_project is set only after loading succeeds, so a load that threw will be
                // retried for the same project.
                m_project = project;
            }
            finally
            {
                m_alarmService.Thaw();
            }
        }

        /// <summary>
        /// Clears both lists before reloading, because InitializeAlarmViewModels only appends.
        /// Reselecting the current project returns early and keeps the lists intact.
        /// </summary>
        private void OnProjectChanged(IProject project)
        {
            if (project == m_project)
                return;
            m_alarmViewModels.Clear();
            m_filteredAlarmViewModels.Clear();
            InitializeAlarmViewModels(project);
        }

        /// <summary>
        /// A new selection re-raises ManuallyDeactivate, so bindings fetch a fresh command whose
        /// CanExecute sees the new entry. With AutoPanOnClick on, the first device node whose
        /// IPAddress equals the alarm's address is selected and panned to; if no node matches, no
        /// message is sent.
        /// </summary>
        public IAlarmViewModel SelectedEntry
        {
            set
            {
                if (this.m_selectedEntry == value)
                    return;

                m_selectedEntry = value;
                RaisePropertyChanged("ManuallyDeactivate");
                RaisePropertyChanged("SelectedEntry");

                if (AutoPanOnClick && m_selectedEntry != null)
                {
                    // m_project is dereferenced here, so a project must be open whenever an entry
                    // is selected with AutoPanOnClick on.
                    var node = m_project.PhysicalNetwork.Nodes.OfType<IDeviceNode>().FirstOrDefault(n => n.IPAddress.Equals(m_selectedEntry.DeviceAddress));
                    if (node != null)
                    {
                        m_messenger.Send(new SelectNodeMessage(node));
                        m_messenger.Send(new PanToNodeRequestMsg(node));
                    }
                }
            }
            get { return m_selectedEntry; }
        }

        /// <summary>
        /// The list changes run through CallAsync, so the bound collections are changed on the UI
        /// thread rather than on the thread that raised the event.
        /// </summary>
        private void OnAlarmRemoved(IAlarm alarm)
        {
            m_uiThreadSynchronizer.CallAsync(() =>
            {
                // Single throws unless exactly one view model wraps this alarm, so each alarm must
                // appear once in m_alarmViewModels. Removing from the filtered list is harmless
                // when the alarm is absent there.
                var avm = m_alarmViewModels.Single(vm => vm.ServiceObject == alarm);
                m_alarmViewModels.Remove(avm);
                m_filteredAlarmViewModels.Remove(avm);
            });
        }

        /// <summary>
        /// The new view model always joins the full list, but joins the filtered list only if it
        /// passes the current filter and search. NewAlarmReceived then fires for it, visible or
        /// not.
        /// </summary>
        private void OnAlarmAdded(IAlarm alarm, AlarmStatus alarmStatus)
        {
            m_uiThreadSynchronizer.CallAsync(() =>
            {
                var avm = new AlarmViewModel(m_project.PhysicalNetwork.FindByIp(alarm.DeviceAddress).FirstOrDefault(), alarm, m_uiThreadSynchronizer);
                m_alarmViewModels.Add(avm);
                if(MatchesConstraints(avm)) m_filteredAlarmViewModels.Add(avm);
                NewAlarmReceived?.Invoke();
            });
        }

        /// <summary>
        /// Rebuilds the full list from a fresh snapshot and then rebuilds the filtered list from
        /// it, so both match the service afterwards.
        /// </summary>
        private void OnServiceReloaded()
        {
            m_uiThreadSynchronizer.CallAsync(() =>
            {
                m_alarmViewModels.Clear();
                foreach (var alarm in m_alarmService.GetAlarmsSnapshot())
                {
                    m_alarmViewModels.Add(new AlarmViewModel(m_project.PhysicalNetwork.FindByIp(alarm.DeviceAddress).FirstOrDefault(), alarm, m_uiThreadSynchronizer));
                }
                UpdateFilteredAlarmViewModels();
            });
        }
        
        /// <summary>
        /// Depends only on the service's expression, not on the search text.
        /// </summary>
        public bool IsFilterActive => m_filteringModeService.CurrentFilterExpression != null;

        /// <summary>
        /// The list to bind: the filtered one while a filter or search text applies, else the full
        /// one. A change to ThereAreConstraints must be followed by a change notification for
        /// Alarms, as FilterString and UpdateFilteredAlarmViewModels both raise.
        /// </summary>
        public ObservableCollection<IAlarmViewModel> Alarms => ThereAreConstraints ? m_filteredAlarmViewModels : m_alarmViewModels;
        public event Action NewAlarmReceived;
        public bool AutoPanOnClick
        {
            set
            {
                if (m_autoPanOnClick == value) return;
                m_autoPanOnClick = value;
                RaisePropertyChanged();
            }

            get { return m_autoPanOnClick; }
        }

        /// <summary>
        /// A new RelayCommand is built on each read. Raising a property change for it makes
        /// bindings pick up a command whose CanExecute sees the current Alarms.
        /// </summary>
        public ICommand AcknowledgeAllInView => new RelayCommand(DoAcknowledgeAllInView, CanAcknowledgeAllInView);
        /// <summary>
        /// Acknowledges only the alarms in Alarms, which is the filtered list when constraints
        /// apply, and only after a Yes.
        /// </summary>
        private void DoAcknowledgeAllInView()
        {
            var result = m_dialogService.MessageBox("Acknowledge all alarms in view?", "Confirm", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question);
            if (result != System.Windows.MessageBoxResult.Yes) return;
            foreach (var vm in Alarms) {
                vm.IsAcknowledged = true;
            }
        }
        private bool CanAcknowledgeAllInView()
        {
            return Alarms.Any();
        }

        public ICommand ExportAlarmList
        {
            get
            {
                return new RelayCommand(DoExportAlarmList, () => Alarms.Any());
            }
        }
        
        /// <summary>
        /// An ordinally equal string does nothing. Otherwise dependent properties and commands are
        /// notified, and the filtered list is rebuilt, which raises Alarms again with the new
        /// contents. A null value is stored as is, and ThereAreConstraints treats it like empty.
        /// </summary>
        public string FilterString
        {
            set
            {
                if (string.Equals(m_filterString, value, StringComparison.Ordinal)) return;
                m_filterString = value;
                RaisePropertyChanged("ThereAreConstraints");
                RaisePropertyChanged("Alarms");
                RaisePropertyChanged("AcknowledgeAllInView");
                RaisePropertyChanged("ExportAlarmList");
                RaisePropertyChanged("ClearList");
                RaisePropertyChanged("FilterString");
                UpdateFilteredAlarmViewModels();
            }
            get { return m_filterString; }
        }

        /// <summary>
        /// A null or empty path from the dialog exports nothing; a failed export is shown as a
        /// warning.
        /// </summary>
        private void DoExportAlarmList() {
            var savePath = m_dialogService.SaveFileDialog(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "", ".csv", "CSV|*.csv");
            if (!string.IsNullOrEmpty(savePath)) {
                if (!ExportToCsv(savePath)) {
                    m_dialogService.MessageBox("Failed to export to CSV.", "Warning", System.Windows.MessageBoxButton.OK,
                        System.Windows.MessageBoxImage.Exclamation);
                }
            }
        }
        /// <summary>
        /// Exports the full list, not just the filtered Alarms, one row per view model with nine
        /// columns in header order. Number and Timestamp use the invariant culture, and
        /// DeviceAddress and Duration use their own ToString. ToList copies the list before
        /// enumeration. Any exception turns into a false result.
        /// </summary>
        private bool ExportToCsv(string path) {
            bool successful = true;

            try {
                m_csvIo.Export(path, new[] {"Number", "Timestamp", "DeviceAddress", "Hostname", "Label", "Location", "Duration"
                    , "Active", "Acknowledged"}, m_alarmViewModels.ToList().Select(entry => new[] {
                    entry.Number.ToString(CultureInfo.InvariantCulture),
                    entry.Timestamp.ToString(CultureInfo.InvariantCulture),
                    entry.DeviceAddress.ToString(),
                    entry.Hostname,
                    entry.Label,
                    entry.Location,
                    entry.Duration.ToString(),
                    entry.IsActive ? "Yes" : "No",
                    entry.IsAcknowledged ? "Yes" : "No"
                }));
            } catch (Exception) {
                successful = false;
            }

            return successful;
        }
        
        public ICommand ManuallyDeactivate => new RelayCommand(DoManuallyDeactivate, CanManuallyDeactivate);
        /// <summary>
        /// Stamps the deactivation with the time provider's current UTC time; CanManuallyDeactivate
        /// enables the command only for a selected, active alarm.
        /// </summary>
        private void DoManuallyDeactivate() {
            var result = m_dialogService.MessageBox("Deactivate alarm?", "Confirm", System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question);
            if (result != System.Windows.MessageBoxResult.Yes) return;
            SelectedEntry.ServiceObject.ManuallyDeactivate(m_timeProvider.UtcNow);
        }
        private bool CanManuallyDeactivate() {
            return SelectedEntry != null && SelectedEntry.IsActive;
        }

        public ICommand ClearList => new RelayCommand(DoClearList, CanClearList);
        
    
        /// <summary>
        /// Asks for confirmation only if some alarm in view is unacknowledged or active; for
        /// example, three acknowledged, inactive alarms clear without a prompt. All is true on an
        /// empty Alarms, but CanClearList disables the command then.
        /// </summary>
        private void DoClearList() {
            var hasAcknowledgedAndInactiveAlarmsOnly = Alarms.All(vm => vm.IsAcknowledged && vm.IsActive == false);

            if (!hasAcknowledgedAndInactiveAlarmsOnly) {
                var result = m_dialogService.MessageBox("There are unacknowledged and or active alarms in the list.\r\nDo you really want to clear it?", "Warning",
                    System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Exclamation);

                if (result != System.Windows.MessageBoxResult.Yes)
                    return;
            }

            // Alarms is copied so that the loop is not disturbed if the collections change during
            // deletion. This method deletes through the repository only and does not edit the
            // lists itself.
            var duplicatedViewModelCollection = new List<IAlarmViewModel>(Alarms);
            foreach (var alarm in duplicatedViewModelCollection) {
                m_alarmRepository.Delete(alarm.ServiceObject);
            }
        }

        private bool CanClearList() {
            return Alarms.Any();
        }

        /// <summary>
        /// Rebuilds the filtered list and updates IsFilterActive. The argument is unused, because
        /// the current expression is read from the service.
        /// </summary>
        private void OnCurrentFilterExpressionChanged(IFilterExpression obj)
        {
            UpdateFilteredAlarmViewModels();
            RaisePropertyChanged(() => IsFilterActive);
        }

        /// <summary>
        /// An alarm counts as included when no filter expression is set or when it has no network
        /// node.
        /// </summary>
        private bool IsIncludedInFilter([NotNull] IAlarmViewModel vm) {
            if (m_filteringModeService.CurrentFilterExpression == null || vm.NetworkNode == null)
                return true;

            return m_filteringModeService.CurrentFilterExpression.Includes(vm.NetworkNode);
        }

        /// <summary>
        /// Matching is left to each view model, using the current search text.
        /// </summary>
        private bool IsIncludedInSearch([NotNull] IAlarmViewModel vm) => vm.MatchesSearchTerm(m_filterString);

        /// <summary>
        /// True when a filter expression is set or the search text is non-empty; it chooses which
        /// list Alarms returns.
        /// </summary>
        private bool ThereAreConstraints => IsFilterActive || !string.IsNullOrEmpty(FilterString);

        private bool MatchesConstraints(IAlarmViewModel vm) => IsIncludedInFilter(vm) && IsIncludedInSearch(vm);

        /// <summary>
        /// Refills the filtered list with matching view models in full-list order, but only when
        /// constraints apply; otherwise it stays empty, since Alarms then returns the full list.
        /// Raising Alarms afterwards lets bindings switch lists when ThereAreConstraints has
        /// changed.
        /// </summary>
        private void UpdateFilteredAlarmViewModels()
        {
            m_filteredAlarmViewModels.Clear();
            if(ThereAreConstraints)
            {
                foreach (var avm in m_alarmViewModels.Where(MatchesConstraints))
                {
                    m_filteredAlarmViewModels.Add(avm);
                }
            }
            RaisePropertyChanged(() => Alarms);
            RaisePropertyChanged(() => AcknowledgeAllInView);
            RaisePropertyChanged(() => ManuallyDeactivate);
        }

        /// <summary>
        /// Every alarm view model for the open project, in snapshot order followed by later
        /// additions.
        /// </summary>
        private readonly ObservableCollection<IAlarmViewModel> m_alarmViewModels = new ObservableCollection<IAlarmViewModel>();
        /// <summary>
        /// Holds a subset of m_alarmViewModels and stays empty while no constraints apply.
        /// </summary>
        private readonly ObservableCollection<IAlarmViewModel> m_filteredAlarmViewModels = new ObservableCollection<IAlarmViewModel>();
        private readonly IMessenger m_messenger;
        private readonly IDialogService m_dialogService;
        private readonly IAlarmService m_alarmService;
        private readonly ICsvIo m_csvIo;
        private readonly IUIThreadSynchronizer m_uiThreadSynchronizer;
        private readonly IFilteringModeService m_filteringModeService;
        private readonly IAlarmRepository m_alarmRepository;
        private readonly ITimeProvider m_timeProvider;
        private IAlarmViewModel m_selectedEntry;
        /// <summary>
        /// Starts as empty rather than null, so no search constraint applies at first.
        /// </summary>
        private string m_filterString = "";
        private IProject m_project;
        /// <summary>
        /// Tells whether the three service handlers are attached, so they are added and removed
        /// only once.
        /// </summary>
        private bool m_listeningToService;
        private bool m_autoPanOnClick;
    }
}
