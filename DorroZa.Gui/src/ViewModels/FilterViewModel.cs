/*
 * Exposes a tree of filters for the open project's physical network and applies the one the user
 * picks. The constructor builds the tree for the project that is open at construction, then
 * rebuilds it on every project change reported by the global state, so Roots follows the current
 * project. Selecting a filter writes its expression into the filtering-mode service and then sends
 * a message asking for a pan to the matching nodes.
 */
using System.Collections.ObjectModel;
using System.Windows.Input;
using ICommand = System.Windows.Input.ICommand;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using DorroZa.ApplicationServices;
using DorroZa.ApplicationServices.Filtering;
using DorroZa.ApplicationServices.Traps;
using DorroZa.Common;
using DorroZa.Gui.Messages;
using DorroZa.Gui.ViewModels.Filtering;
using DorroZa.Models;

namespace DorroZa.Gui.ViewModels
{
    public class FilterViewModel : WeViewModelBase, IFilterViewModel
    {
        private readonly IMessenger m_messenger;
        private readonly IFilteringModeService m_filteringModeService;
        public ObservableCollection<Root> Roots { get; } = new ObservableCollection<Root>();
        public FilterViewModel(IGlobalState globalState, IMessenger messenger, IFilteringModeService filteringModeService, ITrapDatabase trapDatabase, ITimeProvider timeProvider, IFilteringModeSelectorViewModel filteringModeSelectorViewModel, IUIThreadSynchronizer uiThreadSynchronizer)
        {
            if (globalState == null) throw new System.ArgumentNullException("globalState");
            if (messenger == null) throw new System.ArgumentNullException("messenger");
            if (filteringModeService == null) throw new System.ArgumentNullException("filteringModeService");
            if (trapDatabase == null) throw new System.ArgumentNullException("trapDatabase");
            if (timeProvider == null) throw new System.ArgumentNullException("timeProvider");
            if (filteringModeSelectorViewModel == null) throw new System.ArgumentNullException("filteringModeSelectorViewModel");
            if (uiThreadSynchronizer == null) throw new System.ArgumentNullException("uiThreadSynchronizer");
            // HookNetwork works from its parameters because m_messenger and the other fields are
            // not yet assigned at this point.
            HookNetwork(globalState, globalState.CurrentlyOpenProject, messenger, trapDatabase, timeProvider, uiThreadSynchronizer);
            globalState.CurrentlyOpenProjectChanged += (project =>
                HookNetwork(globalState, project, messenger, trapDatabase, timeProvider, uiThreadSynchronizer));
            m_messenger = messenger;
            m_filteringModeService = filteringModeService;
            FilteringModeSelector = filteringModeSelectorViewModel;
        }
        private void HookNetwork(IGlobalState globalState, IProject project, IMessenger messenger, ITrapDatabase trapDatabase, ITimeProvider timeProvider, IUIThreadSynchronizer uiThreadSynchronizer)
        {
            // Clearing first keeps at most one Root, and with no project open (null) the tree
            // stays empty.
            Roots.Clear();
            if (project != null) Roots.Add(new Root(globalState, project.PhysicalNetwork, messenger, trapDatabase, timeProvider, uiThreadSynchronizer));
        }
        /// <summary>
        /// A new RelayCommand is built on every read of this property, and its parameter is the
        /// chosen filter node.
        /// </summary>
        public ICommand SelectFilter { get { return new RelayCommand<Filtering.Base>(DoSelectFilter); } }
        private void DoSelectFilter(Filtering.Base value)
        {
            // A null selection clears the current filter expression instead of throwing.
            m_filteringModeService.CurrentFilterExpression =
                value != null ? value.FilterExpression : null;
            // This is sent only after the expression is updated, so the pan request follows the
            // new filter.
            m_messenger.Send(new PanToFilteredNodesRequestMsg());
        }
        public IFilteringModeSelectorViewModel FilteringModeSelector { get; private set; }
    }
}
