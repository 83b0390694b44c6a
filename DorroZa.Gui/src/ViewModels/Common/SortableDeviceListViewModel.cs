/*
 * Keeps an ordered list of device view models that the user can edit, built from the known device
 * nodes selected in the network, together with the subset the user has selected in the list.
 * Devices enter through AddSelectedNodesToSelection, which wraps each new node via the factory,
 * runs the pluggable AnalyzeIssues delegate on it and raises AddCompleted. The MoveUp, MoveDown
 * and Remove commands then reorder or drop the selected entries. IsLocked and IsBusy gate those
 * commands, and a change of the open project empties both lists.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using DorroZa.ApplicationServices;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.Common {
  public class SortableDeviceListViewModel : WeViewModelBase, ISortableDeviceListViewModel {
    private readonly ISelectionService m_selectionService;
    private readonly IDeviceViewModelFactory m_deviceViewModelFactory;
    /// <summary>
    /// Supplied by the owner. When it is null, analysis only empties each device's issue list, so
    /// HasAnyIssue becomes false.
    /// </summary>
    private Func<IKnownDeviceNode, System.Collections.Generic.IEnumerable<Issue>> analyzeIssues;
    private ObservableCollection<IDeviceViewModel> devices;
    private ObservableCollection<IDeviceViewModel> selectedDevices;
    private bool isLocked;
    private bool isBusy;
    private Func<IDeviceViewModel, string, string> devicePropertyValidator;
    public event EventHandler<EventArgs> AddCompleted;

    public SortableDeviceListViewModel(ISelectionService selectionService, IGlobalState globalState, IDeviceViewModelFactory deviceViewModelFactory) {
      if (selectionService == null)
        throw new ArgumentNullException("selectionService");
      if (globalState == null)
        throw new ArgumentNullException("globalState");
      if (deviceViewModelFactory == null)
        throw new ArgumentNullException("deviceViewModelFactory");
      m_selectionService = selectionService;
      m_deviceViewModelFactory = deviceViewModelFactory;
      // Both lists are cleared on every project switch, since their view models wrap nodes of the
      // project being left.
      globalState.CurrentlyOpenProjectChanged += OnProjectChanged;
      Devices = new ObservableCollection<IDeviceViewModel>();
      SelectedDevices = new ObservableCollection<IDeviceViewModel>();
    }

    private void Clear() {
      Devices.Clear();
      SelectedDevices.Clear();
    }

    private void OnProjectChanged(Models.IProject newProject) {
      Clear();
    }

    public Func<IKnownDeviceNode, System.Collections.Generic.IEnumerable<Issue>> AnalyzeIssues {
      set {
        if (Equals(analyzeIssues, value))
          return;
        analyzeIssues = value;
        RaisePropertyChanged();
      }
      get {
        return analyzeIssues;
      }
    }

    /// <summary>
    /// Reruns analysis over every listed device, for use after AnalyzeIssues or the data it reads
    /// has changed; setting AnalyzeIssues alone does not trigger this.
    /// </summary>
    public void ReanalyzeIssues() {
      foreach (var vm in Devices) {
        AnalyzeIssuesNow(vm);
      }
    }

    public bool HasAnyIssue {
      // Computed on each read. Bindings only see a new value when PropertyChanged is raised for
      // it, which happens in AnalyzeIssuesNow and when Devices is replaced.
      get { return Devices.Any(n => n.Issues.Any()); }
    }

    public bool HasAnyBlockingIssue {
      get { return Devices.Any(n => n.Issues.Any(i => i.Code == IssueCode.Error)); }
    }

    public ObservableCollection<IDeviceViewModel> Devices {
      get {
        return devices;
      }
      set {
        if (Equals(devices, value))
          return;
        devices = value;
        // The command properties are notified too. Each getter builds a fresh RelayCommand, so
        // re-reading it makes the binding evaluate CanExecute against the new state.
        RaisePropertyChanged(() => HasAnyIssue);
        RaisePropertyChanged(() => HasAnyBlockingIssue);
        RaisePropertyChanged(() => MoveUp);
        RaisePropertyChanged(() => MoveDown);
        RaisePropertyChanged(() => Remove);
        RaisePropertyChanged();
      }
    }

    public ObservableCollection<IDeviceViewModel> SelectedDevices {
      get {
        return selectedDevices;
      }
      set {
        if (Equals(selectedDevices, value))
          return;
        selectedDevices = value;
        RaisePropertyChanged(() => MoveUp);
        RaisePropertyChanged(() => MoveDown);
        RaisePropertyChanged(() => Remove);
        RaisePropertyChanged();
      }
    }

    public bool IsLocked {
      set {
        if (isLocked == value)
          return;

        isLocked = value;
        RaisePropertyChanged(() => MoveUp);
        RaisePropertyChanged(() => MoveDown);
        RaisePropertyChanged(() => Remove);
        RaisePropertyChanged();
      }
      get { return isLocked; }
    }

    public bool IsBusy {
      set {
        if (isBusy == value)
          return;

        isBusy = value;
        RaisePropertyChanged(() => MoveUp);
        RaisePropertyChanged(() => MoveDown);
        RaisePropertyChanged(() => Remove);
        RaisePropertyChanged();
      }
      get { return isBusy; }
    }

    public Func<IDeviceViewModel, string, string> DevicePropertyValidator {
      set {
        if (Equals(devicePropertyValidator, value))
          return;
        devicePropertyValidator = value;
        RaisePropertyChanged();
      }
      get { return devicePropertyValidator; }
    }

    public void AddSelectedNodesToSelection(Func<System.Collections.Generic.IEnumerable<IDeviceViewModel>, IKnownDeviceNode, bool> predicate) {
      var selectedDevices = m_selectionService.SelectedNetworkNodesAs<INetworkNode>().OfType<IKnownDeviceNode>();
      // The filter runs lazily against the live Devices list, so a node that appears twice in the
      // selection is added only once. AlreadyAdded compares the models by reference, and the
      // predicate sees the list as it stands before each candidate.
      foreach (var deviceNode in selectedDevices.Where(n => !AlreadyAdded(Devices, n) && predicate(Devices, n))) {
        var vm = m_deviceViewModelFactory.Create(this, deviceNode, DevicePropertyValidator);
        Devices.Add(vm);
        AnalyzeIssuesNow(vm);
        // Raised once per added device inside the loop, not once per batch; nothing is raised when
        // no node qualifies.
        RaiseAddCompleted();
      }
    }

    private void AnalyzeIssuesNow(IDeviceViewModel vm) {
      // Issues are rebuilt from scratch each time, so stale results never survive a reanalysis.
      vm.Issues.Clear();
      var a = AnalyzeIssues;
      if (a != null) {
        foreach (var issue in a(vm.Model)) {
          vm.Issues.Add(issue);
        }
      }
      // Both issue flags are raised here so bindings refresh after every analysis.
      this.RaisePropertyChanged(() => HasAnyIssue);
      this.RaisePropertyChanged(() => HasAnyBlockingIssue);
    }

    private void RaiseAddCompleted() {
      AddCompleted?.Invoke(this, new EventArgs());
    }

    private bool AlreadyAdded(System.Collections.Generic.IEnumerable<IDeviceViewModel> alreadyAdded, IKnownDeviceNode node) {
      return alreadyAdded.Any(vm => vm.Model == node);
    }

    public bool CanAddSelectedNodesToSelection(Func<System.Collections.Generic.IEnumerable<IDeviceViewModel>, IKnownDeviceNode, bool> predicate) {
      // Uses the same filter as AddSelectedNodesToSelection, so it is true exactly when a call
      // would add at least one device. Only IsBusy blocks it; IsLocked does not.
      return !IsBusy && m_selectionService.SelectedNetworkNodesAs<INetworkNode>().OfType<IKnownDeviceNode>().Any(n => !AlreadyAdded(Devices, n) && predicate(Devices, n));
    }

    public void RemoveAll() {
      Clear();
    }

    public System.Windows.Input.ICommand MoveUp {
      get { return new RelayCommand(CommandMoveUp, CommandMoveUpCanExecute); }
    }

    private bool CommandMoveUpCanExecute() {
      return SelectedDevices.Count > 0 && !IsLocked && !IsBusy;
    }

    /// <summary>
    /// Walking top-down lets adjacent selected items move together: for selected [1,2] in A,B,C
    /// each shifts once, giving B,C,A. An item already at index 0 stays, as does a selected block
    /// touching it.
    /// </summary>
    private void CommandMoveUp() {
      for (var i = 0; i < Devices.Count; i++) {
        var vm = Devices[i];
        if (SelectedDevices.Contains(vm)) {
          var pos = Devices.IndexOf(vm);
          var newPos = pos - 1;
          // Skipping a move into a selected neighbour keeps a selected block intact instead of
          // letting its members swap places.
          if (newPos >= 0 && !SelectedDevices.Contains(Devices[newPos])) {
            Devices.Move(pos, newPos);
          }
        }
      }
    }

    public System.Windows.Input.ICommand MoveDown {
      get { return new RelayCommand(CommandMoveDown, CommandMoveDownCanExecute); }
    }

    private bool CommandMoveDownCanExecute() {
      return SelectedDevices.Count > 0 && !IsLocked && !IsBusy;
    }

    private void CommandMoveDown() {
      // Walks bottom-up, the mirror of CommandMoveUp. With A,B,C and A,B selected, B moves below C
      // and then A follows, giving C,A,B; a selected block touching the end stays.
      for (var i = Devices.Count - 1; i >= 0; i--) {
        var vm = Devices[i];
        if (SelectedDevices.Contains(vm)) {
          var pos = Devices.IndexOf(vm);
          var newPos = pos + 1;
          if (newPos < Devices.Count && !SelectedDevices.Contains(Devices[newPos])) {
            Devices.Move(pos, newPos);
          }
        }
      }
    }

    public System.Windows.Input.ICommand Remove {
      get { return new RelayCommand(CommandRemove, CommandRemoveCanExecute); }
    }

    private bool CommandRemoveCanExecute() {
      return SelectedDevices.Count > 0 && !IsLocked && !IsBusy;
    }

    private void CommandRemove() {
      // Iterates backwards so RemoveAt does not shift the indices still to be visited. Entries are
      // removed from Devices only.
      for (var i = Devices.Count - 1; i >= 0; i--) {
        var vm = Devices[i];
        if (SelectedDevices.Contains(vm)) {
          Devices.RemoveAt(i);
        }
      }
    }
  }
}
