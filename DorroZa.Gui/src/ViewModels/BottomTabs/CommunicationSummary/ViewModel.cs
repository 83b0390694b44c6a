/*
 * Polls a per-port communication summary for the selected devices and keeps the merged rows in
 * Database. Selection changes decide which devices are monitored. While not paused, each device
 * gets a Query that runs GetCommunicationSummaryCommand through the command runner. Its
 * continuation, on the UI task scheduler, merges the results by IP address and port ID and, when a
 * refresh interval is chosen, waits that long before starting the next query. Pausing or changing
 * the interval cancels every query. RequestsCount counts commands in flight and drives IsIdle,
 * port selections go out through the messenger, and the rows can be exported to CSV.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using log4net;
using DorroZa.ApplicationServices;
using DorroZa.Commands;
using DorroZa.Common;
using DorroZa.Gui.Converters;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services;

namespace DorroZa.Gui.ViewModels.BottomTabs.CommunicationSummary
{
    public class ViewModel : WeViewModelBase, IViewModel
    {
        /// <summary>
        /// StartQuery silently skips a device once 20 queries are held; that device is tried again
        /// only when a later QueryAllDevices or selection change calls StartQuery for it.
        /// </summary>
        private const int MaxConcurrentQueries = 20;

        private readonly IDeviceQuery m_deviceQuery;
        private readonly IMessenger m_messenger;
        private readonly IUIThreadSynchronizer m_uiThreadSynchronizer;
        private readonly IDialogService m_dialogService;
        private readonly ILog m_log;
        private readonly ICsvIo m_csvIo;
        private readonly ICommandRunnerService m_commandRunnerService;
        /// <summary>
        /// Holds at most one live Query per device; disposing a Query cancels its command and its
        /// pending delay, and the command's continuation then only lowers RequestsCount.
        /// </summary>
        private readonly IDictionary<IDeviceNode, Query> m_deviceQueries = new Dictionary<IDeviceNode, Query>();
        /// <summary>
        /// Selected devices without an IP conflict; only results for devices still in this list are
        /// stored or rescheduled.
        /// </summary>
        private readonly List<IDeviceNode> m_monitoredDevices = new List<IDeviceNode>();
        private int m_requestsCount;
        private Interval m_selectedRefreshInterval;
        private ISummaryMap m_selectedSummary;
        /// <summary>
        /// Starts paused, so nothing is queried until IsPaused is set false.
        /// </summary>
        private bool m_isPaused = true;

        public ObservableCollection<ISummaryMap> Database { get; } = new ObservableCollection<ISummaryMap>();

        public ViewModel(IDeviceQuery deviceQuery, ISelectionService selectionService, IMessenger messenger, IUIThreadSynchronizer uiThreadSynchronizer, IDialogService dialogService, ILog log, ICsvIo csvIo, ICommandRunnerService commandRunnerService)
        {
            if (selectionService == null)
                throw new ArgumentNullException("selectionService");

            if (deviceQuery == null)
                throw new ArgumentNullException("deviceQuery");

            if (messenger == null)
                throw new ArgumentNullException("messenger");

            if (uiThreadSynchronizer == null)
                throw new ArgumentNullException("uiThreadSynchronizer");

            if (dialogService == null)
                throw new ArgumentNullException("dialogService");

            if (log == null)
                throw new ArgumentNullException("log");

            if (csvIo == null)
                throw new ArgumentNullException("csvIo");

            if (commandRunnerService == null)
                throw new ArgumentNullException("commandRunnerService");

            m_deviceQuery = deviceQuery;
            m_messenger = messenger;
            m_uiThreadSynchronizer = uiThreadSynchronizer;
            m_dialogService = dialogService;
            m_log = log;
            m_csvIo = csvIo;
            m_commandRunnerService = commandRunnerService;

            selectionService.SelectedNetworkNodesChanged += OnSelectionChange;

            // The null entry means no refresh: each query runs once and is not rescheduled.
            AvailableRefreshIntervals = new[]
                {
                    new Interval(null),
                    new Interval(TimeSpan.FromSeconds(5d)),
                    new Interval(TimeSpan.FromSeconds(10d)),
                    new Interval(TimeSpan.FromSeconds(30d)),
                    new Interval(TimeSpan.FromSeconds(60d))
                };

            m_selectedRefreshInterval = AvailableRefreshIntervals.Single(i => !i.Seconds.HasValue);
            RequestsCount = 0;
        }

        public IEnumerable<Interval> AvailableRefreshIntervals { get; }

        public Interval SelectedRefreshInterval
        {
            set
            {
                if (Equals(m_selectedRefreshInterval, value))
                    return;

                // Cancelling before the new value is stored keeps delays pending under the old
                // interval from starting further queries.
                CancelAllQueries();
                m_selectedRefreshInterval = value;
                RaisePropertyChanged(() => SelectedRefreshInterval);

                // Choosing the no-refresh entry starts no query. The counter is reset to zero so
                // IsIdle turns true at once; late continuations of cancelled commands still
                // decrement it, and the setter clamps the result at zero.
                if (m_selectedRefreshInterval.Seconds.HasValue && !m_isPaused)
                    QueryAllDevices();
                else
                    RequestsCount = 0;

                NotifyPortSelectionObserver();
            }
            get { return m_selectedRefreshInterval; }
        }

        /// <summary>
        /// Item1 holds devices only in the new list (added) and Item2 those only in the old one
        /// (removed): new {A,B} against old {B,C} gives ({A},{C}).
        /// </summary>
        private Tuple<IList<IDeviceNode>, IList<IDeviceNode>> FindDifference(IList<IDeviceNode> @new, IList<IDeviceNode> old) =>
            new Tuple<IList<IDeviceNode>, IList<IDeviceNode>>(
                @new.Where(d => !old.Contains(d)).ToList(),
                old.Where(d => !@new.Contains(d)).ToList()
            );

        private void OnSelectionChange(IEnumerable<INetworkNode> @new)
        {
            // Non-device nodes in the selection are ignored.
            var newDevices = @new.OfType<IDeviceNode>().ToList();
            var diff = FindDifference(newDevices, m_monitoredDevices);
            foreach (var removedDevice in diff.Item2)
            {
                m_monitoredDevices.Remove(removedDevice);
                // Rows are copied to an array first because Database is modified inside the loop.
                var entries = Database.Where(entry => entry.OwningDeviceId == removedDevice.Id).ToArray();
                foreach (var entry in entries)
                {
                    Database.Remove(entry);
                }

                if (m_deviceQueries.ContainsKey(removedDevice))
                {
                    m_deviceQueries[removedDevice].Dispose();
                    m_deviceQueries.Remove(removedDevice);
                }
            }

            // Devices with an IP conflict are never monitored, so they get no rows and no queries.
            foreach (var newDevice in diff.Item1.Where(d => !d.IpConflict))
            {
                m_monitoredDevices.Add(newDevice);
                if (!m_isPaused)
                    StartQuery(newDevice);
            }
            NotifyPortSelectionObserver();
        }

        /// <summary>
        /// The Query is registered only after RunCommand returns. If RunCommand throws, the counter
        /// is rolled back and the query disposed, leaving no entry.
        /// </summary>
        private void StartQuery(IDeviceNode device)
        {
            if (m_deviceQueries.Count >= MaxConcurrentQueries)
                return;

            var query = new Query();
            try
            {
                ++RequestsCount;
                m_commandRunnerService.RunCommand(device,
                        new GetCommunicationSummaryCommand(device, m_deviceQuery, query.CancellationTokenSource.Token))
                    .ContinueWith(t =>
                    {
                        // Runs however the command ended, so the counter is always decremented
                        // here.
                        --RequestsCount;

                        if (t.IsFaulted)
                            m_log.Error("Communication summary command failed", t.Exception);

                        // Don't do anything if our cancellation was requested.
                        if (query.IsCancelled)
                            return;

                        // The device may have been deselected while its command ran; its rows are
                        // then already gone and are not re-added.
                        if (m_monitoredDevices.Contains(device))
                        {
                            if (t.Status == TaskStatus.RanToCompletion && t.Result != null)
                            {
                                foreach (var entry in t.Result)
                                {
                                    // SingleOrDefault relies on at most one row per IP address and
                                    // port ID, which this update-or-add keeps. An existing row is
                                    // updated in place rather than replaced, so a selected row
                                    // stays selected.
                                    var existing = Database.SingleOrDefault(n =>
                                        n.IpAddress.Equals(device.IPAddress) && n.PortSummary.PortId.Equals(entry.PortId));
                                    if (existing != null)
                                        existing.PortSummary = entry;
                                    else
                                        Database.Add(new SummaryMap
                                        {
                                            OwningDeviceId = device.Id,
                                            IpAddress = device.IPAddress,
                                            PortSummary = entry
                                        });
                                }
                            }

                            // The same Query is handed on, so disposing it also cancels the
                            // pending delay.
                            if (m_selectedRefreshInterval.Seconds.HasValue)
                                StartNextQuery(device, m_selectedRefreshInterval.Seconds.Value, query);
                        }
                    }, System.Threading.CancellationToken.None,
                        TaskContinuationOptions.None,
                        m_uiThreadSynchronizer.UITaskScheduler);

                // The indexer overwrites any earlier entry for the device instead of throwing as
                // Add would.
                m_deviceQueries[device] = query;
            }
            catch (Exception error)
            {
                m_log.Error("Failed to start command", error);
                --RequestsCount;
                query.Dispose();
            }
        }

        private void StartNextQuery(IDeviceNode device, TimeSpan delay, Query query)
        {
            // The continuation is given the query's token too, so after a cancel during the delay
            // it never runs and neither removes the entry nor restarts the device. Removing the
            // entry before StartQuery frees its slot under the limit.
            Task.Delay(delay, query.CancellationTokenSource.Token).ContinueWith(t =>
            {
                m_deviceQueries.Remove(device);
                if (m_monitoredDevices.Contains(device))
                {
                    StartQuery(device);
                }
            }, query.CancellationTokenSource.Token, TaskContinuationOptions.None,
                m_uiThreadSynchronizer.UITaskScheduler);
        }

        private int RequestsCount
        {
            get { return m_requestsCount; }
            set
            {
                if (m_requestsCount == value)
                    return;

                // Negative values are stored as zero; equal values skip both notifications.
                m_requestsCount = value >= 0 ? value : 0;
                RaisePropertyChanged(() => IsIdle);
                RaisePropertyChanged(() => RequestsCount);
            }
        }

        private void QueryAllDevices()
        {
            foreach (var device in m_monitoredDevices)
            {
                StartQuery(device);
            }
        }

        private void CancelAllQueries()
        {
            // Disposal semantics are those of Query described on m_deviceQueries; the dictionary
            // is cleared only after the loop so enumeration is not disturbed.
            foreach (var device in m_deviceQueries.Keys)
            {
                m_deviceQueries[device].Dispose();
            }

            m_deviceQueries.Clear();
        }

        public ISummaryMap SelectedSummary
        {
            set
            {
                if (ReferenceEquals(m_selectedSummary, value))
                    return;

                m_selectedSummary = value;
                RaisePropertyChanged(() => SelectedSummary);
                NotifyPortSelectionObserver();
            }
            get { return m_selectedSummary; }
        }

        private void NotifyPortSelectionObserver()
        {
            // A port is reported only when a summary is selected and exactly one device is
            // monitored; otherwise a message with null port and interval is sent.
            if (m_selectedSummary == null || m_monitoredDevices.Count != 1)
            {
                m_messenger.Send(new CommunicationSummaryPortSelected
                {
                    Port = null,
                    RefreshInterval = null
                });
            }
            else
            {
                var device = m_monitoredDevices.FirstOrDefault(n =>
                    n.IPAddress.Equals(m_selectedSummary.IpAddress));
                // Port stays null when no monitored device has the row's IP address or the device
                // has no port with that ID.
                var port = device?.Ports.FirstOrDefault(p => p.PortId == m_selectedSummary.PortSummary.PortId);
                m_messenger.Send(new CommunicationSummaryPortSelected
                {
                    Port = port,
                    RefreshInterval = SelectedRefreshInterval.Seconds
                });
            }
        }

        public bool IsIdle => RequestsCount == 0;

        /// <summary>
        /// A new RelayCommand is created on every read of this property.
        /// </summary>
        public System.Windows.Input.ICommand ExportCommunicationSummary =>
            new RelayCommand(DoExportCommunicationSummary, CanExportCommunicationSummary);

        public bool IsPaused
        {
            get { return m_isPaused; }
            set
            {
                if (m_isPaused == value)
                    return;

                m_isPaused = value;
                RaisePropertyChanged(() => IsPaused);

                // Resuming queries every monitored device whatever the interval, so with no
                // refresh one round runs.
                if (m_isPaused)
                    CancelAllQueries();
                else
                    QueryAllDevices();
            }
        }

        private void DoExportCommunicationSummary()
        {
            var fileName = m_dialogService.SaveFileDialog(
                Environment.GetFolderPath(Environment.SpecialFolder.Personal), "", ".csv",
                "CSV|*.csv");

            // A null name means the dialog was cancelled, and nothing is written.
            if (fileName != null)
            {
                try
                {
                    ExportToCsv(fileName);
                }
                catch (Exception ex)
                {
                    m_log.Error("Failed to export communication summary.", ex);
                    m_dialogService.MessageBox($"Failed to export to CSV: {ex.Message}", "Error",
                        MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
        }

        /// <summary>
        /// Writes one row per Database entry in header order. Counters use the invariant culture
        /// and become empty strings when null; SNR goes through the IntToNotApplicable converter.
        /// </summary>
        private void ExportToCsv(string path)
        {
            var snrConverter = new IntToNotApplicable();
            m_csvIo.Export(path, new[]
                {
                    "IP Address", // 0
                    "Port description", // 1
                    "Port ID", // 2
                    "Link", // 3
                    "State", // 4
                    "Speed", // 5
                    "Duplex", // 6
                    "SNR", // 7
                    "Total bytes in", // 8
                    "Total bytes out", // 9
                    "FCS errors", // 10,
                }, Database.Select(
                    entry =>
                    {
                        return new[]
                        {
                            entry.IpAddress.ToString(), // 0
                            entry.PortSummary.PortName.ToString(), // 1
                            entry.PortSummary.PortIdAsText, // 2
                            entry.PortSummary.Link, // 3
                            entry.PortSummary.StateReMapped, // 4
                            entry.PortSummary.SpeedHumanReadable, // 5
                            entry.PortSummary.Duplex, // 6,
                            snrConverter.Convert(entry.PortSummary.SNR, typeof(int), null, System.Globalization.CultureInfo.InvariantCulture).ToString(), // 7
                            entry.PortSummary.TotalBytesIn?.ToString(System.Globalization.CultureInfo.InvariantCulture) ?? "", // 8
                            entry.PortSummary.TotalBytesOut?.ToString(System.Globalization.CultureInfo.InvariantCulture) ?? "", // 9
                            entry.PortSummary.FcsErrors?.ToString(System.Globalization.CultureInfo.InvariantCulture) ?? "" // 10
                        };
                    }));
        }

        /// <summary>
        /// Export is enabled only while Database holds at least one row.
        /// </summary>
        private bool CanExportCommunicationSummary() => Database.Count > 0;
    }
}
