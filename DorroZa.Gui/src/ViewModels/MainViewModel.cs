/*
 * Gathers the view models that make up the main window and builds its title. Most parts are
 * injected as they are, but the logical network and diagnostics view models are made by their
 * factories, once, in the constructor. The title depends on the open project, its dirty flag and
 * the simulation switch. So the view model follows the global state's project changes and the
 * current project's IsDirtyChanged event, and raises a Title change after either one.
 */
using System;
using VendorBranding;
using DorroZa.ApplicationServices;
using DorroZa.Models;

namespace DorroZa.Gui.ViewModels
{
    /// <summary>
    /// What the main window shows: the command bar (with the search), the status bar, the filter
    /// menu, the physical and logical network views, the diagnostics view and the right-hand and
    /// bottom tabs; the simulator tab exists only in simulation mode. The window title follows the
    /// open project and its unsaved state.
    /// </summary>
    public class MainViewModel : WeViewModelBase
    {
        private readonly IVendor m_vendor;
        private readonly ICommandLineSwitches m_commandLineSwitches;
        /// <summary>
        /// This is the project whose IsDirtyChanged is currently subscribed; it is null when no
        /// project is open.
        /// </summary>
        private IProject m_project;

        /// <summary>
        /// The simulator view model is optional and is the only argument not checked for null.
        /// </summary>
        public MainViewModel(IVendor vendor, ICommandLineSwitches commandLineSwitches, IGlobalState globalState,
                             ICommandViewModel command, IStatusbarViewModel statusbar, IFilterViewModel filter,
                             PhysicalNetwork.IViewModel physicalNetwork, LogicalNetwork.IViewModelFactory logicalNetworkFactory,
                             Diagnostics.IViewModelFactory diagnosticsFactory,
                             RightHandSideTabs.IViewModel rightHandSideTabs, BottomTabs.IViewModel bottomTabs,
                             BottomTabs.Simulator.IViewModel simulator = null)
        {
            if (vendor == null) throw new ArgumentNullException(nameof(vendor));
            if (commandLineSwitches == null) throw new ArgumentNullException(nameof(commandLineSwitches));
            if (globalState == null) throw new ArgumentNullException(nameof(globalState));
            if (command == null) throw new ArgumentNullException(nameof(command));
            if (statusbar == null) throw new ArgumentNullException(nameof(statusbar));
            if (filter == null) throw new ArgumentNullException(nameof(filter));
            if (physicalNetwork == null) throw new ArgumentNullException(nameof(physicalNetwork));
            if (logicalNetworkFactory == null) throw new ArgumentNullException(nameof(logicalNetworkFactory));
            if (diagnosticsFactory == null) throw new ArgumentNullException(nameof(diagnosticsFactory));
            if (rightHandSideTabs == null) throw new ArgumentNullException(nameof(rightHandSideTabs));
            if (bottomTabs == null) throw new ArgumentNullException(nameof(bottomTabs));

            m_vendor = vendor;
            m_commandLineSwitches = commandLineSwitches;
            Command = command;
            Statusbar = statusbar;
            Filter = filter;
            PhysicalNetwork = physicalNetwork;
            // Each MainViewModel gets its own logical network and diagnostics view models from
            // these factories.
            LogicalNetwork = logicalNetworkFactory.Create();
            Diagnostics = diagnosticsFactory.Create();
            RightHandSideTabs = rightHandSideTabs;
            BottomTabs = bottomTabs;
            Simulator = simulator;

            globalState.CurrentlyOpenProjectChanged += OnProjectChanged;
            // The handler is called once by hand, so that the title and the IsDirtyChanged
            // subscription match a project that is already open when the view model is built.
            OnProjectChanged(globalState.CurrentlyOpenProject);
        }

        public ICommandViewModel Command { get; }

        /// <summary>
        /// The value is read through Command each time, so it follows whatever search view model
        /// Command exposes.
        /// </summary>
        public ISearchViewModel Search => Command.Search;

        public IStatusbarViewModel Statusbar { get; }

        public IFilterViewModel Filter { get; }

        public PhysicalNetwork.IViewModel PhysicalNetwork { get; }

        public LogicalNetwork.IViewModel LogicalNetwork { get; }

        public Diagnostics.IViewModel Diagnostics { get; }

        public RightHandSideTabs.IViewModel RightHandSideTabs { get; }

        public BottomTabs.IViewModel BottomTabs { get; }

        /// <summary>
        /// Null outside simulation mode.
        /// </summary>
        public BottomTabs.Simulator.IViewModel Simulator { get; }

        /// <summary>
        /// The value is read from the switches on each access.
        /// </summary>
        public bool IsSimulation => m_commandLineSwitches.RunSimulation;

        /// <summary>
        /// For example "Product - Plant *" for the unsaved project Plant; a project never saved is
        /// "Untitled". Simulation mode is named at the end.
        /// </summary>
        public string Title
        {
            get
            {
                // With no project open and in simulation mode, this gives the product name
                // followed by " (simulation)".
                var title = m_vendor.ProductName;
                if (m_project != null)
                    title += $" - {m_project.Name ?? "Untitled"}{(m_project.IsDirty ? " *" : "")}";
                if (IsSimulation)
                    title += " (simulation)";
                return title;
            }
        }

        private void OnProjectChanged(IProject project)
        {
            // The old project is unsubscribed first, so its later dirty changes no longer raise
            // Title changes here.
            if (m_project != null)
                m_project.IsDirtyChanged -= OnIsDirtyChanged;
            m_project = project;
            if (m_project != null)
                m_project.IsDirtyChanged += OnIsDirtyChanged;
            // Title is raised on every project change, since the name, the dirty flag or whether
            // any project is open may all have changed.
            RaisePropertyChanged(nameof(Title));
        }

        private void OnIsDirtyChanged()
        {
            // Title is the only property here that depends on the dirty flag.
            RaisePropertyChanged(nameof(Title));
        }
    }
}
