/*
 * Base for list view models that collect vendor device nodes picked in the selection service, let
 * the user reorder or remove them, and leave applying the list to a subclass. Selected nodes pass
 * through the add filter, the IP-conflict check and the firmware check, then go to the subclass's
 * Add, one call per node not already listed. Each added node increments Count, and Count drives
 * IsBusy; setting Count back to zero clears IsBusy, which fires AddCompleted and re-raises every
 * property. Every command is disabled while busy, and a project change empties both lists.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using GalaSoft.MvvmLight.CommandWpf;
using DorroZa.ApplicationServices;
using DorroZa.Common;
using DorroZa.Models;
using DorroZa.Models.PhysicalNetwork;
using System.Windows.Input;
using ICommand = System.Windows.Input.ICommand;

namespace DorroZa.Gui.ViewModels.Common
{
    public abstract class CfgNodeListViewModelBase<TItemViewModel> : WeViewModelBase where TItemViewModel : INodeOwner
    {
        private readonly IGlobalState m_globalState;
        /// <summary>
        /// Extra predicate applied to selected nodes before the built-in checks, in both the add
        /// path and the can-add path.
        /// </summary>
        private readonly Func<IVendorDeviceNode, bool> m_addFilter;
        private bool m_isBusy;
        private int m_count;
        private decimal m_nodesToApply;
        private string m_errorMessage;
        private ObservableCollection<TItemViewModel> m_selectedDevices;
        private bool m_allowOrdering;

        /// <summary>
        /// Called once for each node that passes the filters and is not yet in Devices; the caller
        /// increments Count right after it returns.
        /// </summary>
        protected abstract void Add(IVendorDeviceNode vendorDevice);
        protected abstract void CommandApply();
        public event EventHandler<EventArgs> AddCompleted;

        protected CfgNodeListViewModelBase(
            ISelectionService selectionService,
            IGlobalState globalState, Func<IVendorDeviceNode, bool> addFilter)
        {
            if (selectionService == null) throw new ArgumentNullException("selectionService");
            if (globalState == null) throw new ArgumentNullException("globalState");

            SelectionService = selectionService;
            m_globalState = globalState;
            m_addFilter = addFilter;
            Devices = new ObservableCollection<TItemViewModel>();
            SelectedDevices = new ObservableCollection<TItemViewModel>();
            // Each project change runs OnProjectChanged, which by default clears both lists.
            m_globalState.CurrentlyOpenProjectChanged += OnProjectChanged;
        }

        private void Clear()
        {
            Devices.Clear();
            SelectedDevices.Clear();
        }

        protected virtual void OnProjectChanged(IProject obj)
        {
            Clear();
        }

        public string ErrorMessage
        {
            // HasErrorMessage is raised only when the text actually changes, but ErrorMessage
            // itself is raised on every set, even when the value is the same.
            protected set
            {
                if (m_errorMessage != value)
                {
                    m_errorMessage = value;
                    RaisePropertyChanged("HasErrorMessage");
                }
                RaisePropertyChanged("ErrorMessage");
            }
            get { return m_errorMessage; }
        }

        public bool HasErrorMessage
        {
            get { return !string.IsNullOrEmpty(ErrorMessage); }
        }

        public ObservableCollection<TItemViewModel> Devices { get; }

        public ObservableCollection<TItemViewModel> SelectedDevices
        {
            get { return m_selectedDevices; }
            set
            {
                // ObservableCollection keeps reference equality, so assigning the same instance
                // raises nothing.
                if (Equals(m_selectedDevices, value)) return;
                m_selectedDevices = value;
                RaisePropertyChanged("SelectedDevices");
            }
        }

        public bool AllowOrdering
        {
            get { return m_allowOrdering; }
            protected set
            {
                if (m_allowOrdering == value) return;
                m_allowOrdering = value;
                RaisePropertyChanged("AllowOrdering");
            }
        }

        public bool IsBusy
        {
            get { return m_isBusy; }
            // Only the true-to-false transition fires AddCompleted, and it fires before the IsBusy
            // change itself is raised.
            set
            {
                if (IsBusy == value) return;
                m_isBusy = value;
                if (!m_isBusy) RaiseAddCompleted();
                RaisePropertyChanged("IsBusy");
            }
        }

        /// <summary>
        /// Each read returns a new RelayCommand. It is enabled when something is selected and the
        /// list is not busy.
        /// </summary>
        public ICommand MoveUp
        {
            get
            {
                return new RelayCommand(CommandMoveUp, CommandMoveUpCanExecute);
            }
        }

        private bool CommandMoveUpCanExecute()
        {
            return SelectedDevices.Count > 0 && !IsBusy;
        }

        /// <summary>
        /// Walks top to bottom so a selected block moves up together; an item already at index 0
        /// stays put, as does a selected block touching it, and the others still move, for
        /// example selected at 0 and 2 gives 0 and 1.
        /// </summary>
        private void CommandMoveUp()
        {
            for (var i = 0; i < Devices.Count; i++)
            {
                var device = Devices[i];
                if (SelectedDevices.Contains(device))
                {
                    var oldIndex = Devices.IndexOf(device);
                    var newIndex = oldIndex - 1;
                    if (newIndex < 0 || SelectedDevices.Contains(Devices[newIndex])) continue;
                    Devices.Move(oldIndex, newIndex);
                }
            }
        }

        public ICommand MoveDown
        {
            get
            {
                return new RelayCommand(CommandMoveDown, CommandMoveDownCanExecute);
            }
        }

        private bool CommandMoveDownCanExecute()
        {
            return SelectedDevices.Count > 0 && !IsBusy;
        }

        /// <summary>
        /// Mirror of CommandMoveUp, walking bottom to top. With five items and a selection at 2 and
        /// 4, item 4 stays last and item 2 moves to 3, leaving the selection at 3 and 4.
        /// </summary>
        private void CommandMoveDown()
        {
            for (var i = Devices.Count - 1; i >= 0; i--)
            {
                var device = Devices[i];
                if (SelectedDevices.Contains(device))
                {
                    var oldIndex = Devices.IndexOf(device);
                    var newIndex = oldIndex + 1;
                    if (newIndex >= Devices.Count || SelectedDevices.Contains(Devices[newIndex])) continue;
                    Devices.Move(oldIndex, newIndex);
                }
            }
        }

        public ICommand Remove
        {
            get
            {
                return new RelayCommand(CommandRemove, CommandRemoveCanExecute);
            }
        }

        protected int Count
        {
            get { return m_count; }
            set
            {
                // IsBusy follows Count > 0. Going from 0 to 1 marks the list busy; going from 1 to
                // 0 clears it and fires AddCompleted.
                if (Count == value) return;
                m_count = value;
                IsBusy = m_count > 0;
                RaisePropertyChanged("Count");
            }
        }

        protected ISelectionService SelectionService { get; }

        private bool CommandRemoveCanExecute()
        {
            return SelectedDevices.Count > 0 && !IsBusy;
        }

        private void CommandRemove()
        {
            // Need to loop in reverse order, otherwise deleting an item will change the index that
            // DataGrid thinks is selected
            for (var i = Devices.Count - 1; i >= 0; i--)
            {
                var device = Devices[i];
                if (SelectedDevices.Contains(device))
                {
                    Devices.RemoveAt(i);
                }
            }
        }

        public ICommand AddSelected => new RelayCommand(CommandAddSelected, CommandAddSelectedCanExecute);

        private void CommandAddSelected()
        {
            AddSelectedTaldeVikNodesToSelection();
        }

        private bool CommandAddSelectedCanExecute()
        {
            return CanAddSelectedTaldeVikNodesToSelection() && !IsBusy;
        }

        public void AddSelectedTaldeVikNodesToSelection()
        {
            // The selection is taken as an array and then filtered. Nodes with an IP conflict or
            // with a missing or invalid firmware version are dropped, and nodes already in Devices
            // are skipped in the loop below.
            var nodes = SelectionService.SelectedNetworkNodesAsArrayOf<INetworkNode>()
                .OfType<IVendorDeviceNode>()
                .Where(m_addFilter)
                .Where(n => !n.IpConflict && n.FirmwareVersion != null && n.FirmwareVersion.IsValid)
                .ToArray();
            foreach (var node in nodes)
            {
                if (HasBeenAdded(node)) continue;
                Add(node);
                Count++;
            }
        }

        /// <summary>
        /// Uses the same filters as AddSelectedTaldeVikNodesToSelection, so the command is enabled only
        /// when at least one new node would be added.
        /// </summary>
        public bool CanAddSelectedTaldeVikNodesToSelection()
        {
            return SelectionService.SelectedNetworkNodesAs<INetworkNode>()
                .OfType<IVendorDeviceNode>()
                .Where(m_addFilter)
                .Where(n => !n.IpConflict && n.FirmwareVersion != null && n.FirmwareVersion.IsValid)
                .Any(node => Devices.FirstOrDefault(n => n.Model == node) == null);
        }

        /// <summary>
        /// A node counts as added when any item's Model equals it. The can-add check uses the same
        /// test.
        /// </summary>
        protected bool HasBeenAdded(IVendorDeviceNode node)
        {
            return Devices.Any(d => d.Model == node);
        }

        /// <summary>
        /// After the event, every property is re-raised so each binding re-reads its value.
        /// </summary>
        private void RaiseAddCompleted()
        {
            AddCompleted?.Invoke(this, new EventArgs());
            RaiseAllPropertiesChanged();
        }

        public ICommand RemoveAll => new RelayCommand(CommandRemoveAll, CommandRemoveAllCanExecute);

        private void CommandRemoveAll()
        {
            // Clears the selection as well as Devices.
            Clear();
        }

        private bool CommandRemoveAllCanExecute()
        {
            return Devices != null && Devices.Count > 0 && !IsBusy;
        }

        /// <summary>
        /// RemoveAll and Apply both need a non-empty list and a list that is not busy. Subclasses
        /// can change Apply's rule by overriding CommandApplyCanExecute.
        /// </summary>
        public ICommand Apply => new RelayCommand(CommandApply, CommandApplyCanExecute);

        protected virtual bool CommandApplyCanExecute()
        {
            return Devices != null && Devices.Count > 0 && !IsBusy;
        }
        
        public decimal NodesToApply
        {
            get { return m_nodesToApply; }
            set
            {
                // A new value re-raises every property and then NodesToApply itself. An equal
                // value raises nothing.
                if (System.Collections.Generic.EqualityComparer<decimal>.Default.Equals(NodesToApply, value)) return;
                m_nodesToApply = value;
                RaiseAllPropertiesChanged();
                RaisePropertyChanged("NodesToApply");
            }
        }

        /// <summary>
        /// Null when no project is open, through the null-conditional access.
        /// </summary>
        protected INetwork Network => m_globalState.CurrentlyOpenProject?.PhysicalNetwork;
    }
}
