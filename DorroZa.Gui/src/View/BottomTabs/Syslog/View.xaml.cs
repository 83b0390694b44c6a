/*
 * Keeps one LogContentView per device in the view model's SeenDevices collection, stacked in
 * PlaceHolder with at most the selected one visible. HookDataContext first detaches from the
 * previous view model and tears down its views, then builds views for the new model and subscribes
 * to its events. Collection changes add or drop views, log lines are routed to the view of the
 * device that raised them, and SelectedDeviceChanged swaps which single view is shown.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using DorroZa.Gui.ViewModels.BottomTabs.Syslog;

namespace DorroZa.Gui.View.BottomTabs.Syslog
{
    /// <summary>
    /// Interaction logic for View.xaml
    /// </summary>
    public partial class View
    {
        IViewModel m_viewModel;
        IDeviceViewModel m_selectedDeviceViewModel;

        /// <summary>
        /// Keyed by device instance; later lookups index it directly, so a device's view must be
        /// set up before its lines, removal or selection arrive.
        /// </summary>
        readonly IDictionary<IDeviceViewModel, LogContentView> m_logContentViews = new Dictionary<IDeviceViewModel, LogContentView>();

        public View()
        {
            InitializeComponent();
            // Covers a DataContext already set before the handler is attached, since the handler
            // only sees later changes.
            HookDataContext(DataContext);
            DataContextChanged += OnDataContextChanged;
        }

        private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue == e.OldValue)
                return;

            HookDataContext(e.NewValue);
        }

        private void HookDataContext(object dataContext)
        {
            if (m_viewModel != null){
                m_viewModel.SelectedDeviceChanged -= OnSelectedDeviceChanged;
                m_viewModel.SeenDevices.CollectionChanged -= OnSeenDevicesChanged;
                ClearLogViews();
            }

            m_viewModel = dataContext as IViewModel;

            if (m_viewModel != null){
                // Views are built before subscribing to SelectedDeviceChanged so a selection event
                // finds its device's view in the dictionary.
                SetupLogViews();
                m_viewModel.SelectedDeviceChanged += OnSelectedDeviceChanged;
            }
        }

        private void OnSelectedDeviceChanged(IDeviceViewModel newSelectedDevice)
        {
            SetSelectedDeviceView(newSelectedDevice);
        }

        private void SetSelectedDeviceView(IDeviceViewModel selectedDevice)
        {
            // Reselecting the same device does nothing, which also makes
            // SetSelectedDeviceView(null) harmless when nothing is selected.
            if (ReferenceEquals(selectedDevice, m_selectedDeviceViewModel))
                return;

            if (m_selectedDeviceViewModel != null)
                m_logContentViews[m_selectedDeviceViewModel].Visibility = Visibility.Hidden;

            m_selectedDeviceViewModel = selectedDevice;

            if (m_selectedDeviceViewModel != null)
                m_logContentViews[m_selectedDeviceViewModel].Visibility = Visibility.Visible;
        }

        private void SetupLogViews()
        {
            foreach (var device in m_viewModel.SeenDevices){
                SetupLogView(device);
            }
            m_viewModel.SeenDevices.CollectionChanged += OnSeenDevicesChanged;
        }

        private void SetupLogView(IDeviceViewModel device)
        {
            // The view starts Hidden and holds the device's existing log; it is shown only once
            // its device is selected.
            var logContentView = new LogContentView(device.TakeInitialLogContent()){
                    Visibility = Visibility.Hidden,
                    DataContext = device,
                    HorizontalAlignment = HorizontalAlignment.Stretch,
                    VerticalAlignment = VerticalAlignment.Stretch
                };

            PlaceHolder.Children.Add(logContentView);
            m_logContentViews[device] = logContentView;

            device.LineAddedToLogContent += OnLineAddedToLogContent;
        }

        private void OnSeenDevicesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // reset events can't be undone so we'll take the short route
            if (e.Action == NotifyCollectionChangedAction.Reset){
                // A Reset carries no list of removed items, so every view is torn down.
                ClearLogViews();
                return;
            }

            // Removals run before additions, so a Move or Replace listing the same device in both
            // lists ends with a fresh view rather than a missing key.
            if (e.OldItems != null){
                foreach (IDeviceViewModel device in e.OldItems){
                    ClearLogView(device);
                }
            }

            if (e.NewItems != null){
                foreach (IDeviceViewModel device in e.NewItems){
                    SetupLogView(device);
                }
            }
        }

        private void ClearLogViews()
        {
            // Each ClearLogView removes its own key, so this loop drains the dictionary; a foreach
            // over it would fail because the dictionary changes while enumerating.
            while (m_logContentViews.Any())
                ClearLogView(m_logContentViews.First().Key);

            m_logContentViews.Clear();
        }

        private void ClearLogView(IDeviceViewModel device)
        {
            // Deselecting first keeps the selection from pointing at a device whose view is gone.
            if (ReferenceEquals(device, m_selectedDeviceViewModel))
                SetSelectedDeviceView(null);

            PlaceHolder.Children.Remove(m_logContentViews[device]);
            m_logContentViews.Remove(device);
            device.LineAddedToLogContent -= OnLineAddedToLogContent;
        }

        private void OnLineAddedToLogContent(IDeviceViewModel device, string line)
        {
            // The subscription lives exactly as long as the dictionary entry, so the key is
            // present here.
            m_logContentViews[device].AppendText(line);
        }
    }
}
