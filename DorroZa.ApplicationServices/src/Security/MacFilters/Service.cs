/*
 * Collects MAC-related state from a set of switches and pushes MAC filter configuration back to
 * them. Scan runs its phases in a fixed order: LLDP status, current MAC filters, port status, then
 * repeated FDB sweeps until cancellation. Within a phase all devices are queried in parallel, and
 * Scan returns false as soon as a phase leaves any device failed. Every phase goes through
 * RunCommandAndCollectInformation, which files each device's result into a shared dictionary of
 * ScannedDevice keyed by IP address. Apply runs one ApplyMacFiltersCommand per device
 * concurrently.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using DorroZa.Commands;
using DorroZa.Common;
using DorroZa.Models.Extensions;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services;
using DorroZa.Services.TaldeVik;
using DorroZa.Services.TaldeVik.Fdb;
using DorroZa.Services.TaldeVik.Security.MacFilter;

namespace DorroZa.ApplicationServices.Security.MacFilters
{
    public class Service : IService
    {
        readonly ICommandRunnerService m_commandRunnerService;
        readonly ILog m_log;
        readonly DorroZa.Services.TaldeVik.Security.MacFilter.IService m_macFilterApplicationService;
        readonly IDeviceReferenceFactory m_deviceReferenceFactory;
        readonly ITimeProvider m_timeProvider;
        readonly IScanningService m_scanningService;
        readonly IPortsService m_portsService;
        readonly IStatusReporter m_statusReporter;
        readonly IThreadControl m_threadControl;

        public Service(ICommandRunnerService commandRunnerService, 
            ILog log, 
            DorroZa.Services.TaldeVik.Security.MacFilter.IService macFilterApplicationService, 
            IDeviceReferenceFactory deviceReferenceFactory,
            ITimeProvider timeProvider,
            IScanningService scanningService,
            IPortsService portsService,
            IStatusReporter statusReporter,
            IThreadControl threadControl)
        {
            if (commandRunnerService == null) throw new ArgumentNullException(nameof(commandRunnerService));
            if (log == null) throw new ArgumentNullException(nameof(log));
            if (macFilterApplicationService == null) throw new ArgumentNullException(nameof(macFilterApplicationService));
            if (deviceReferenceFactory == null) throw new ArgumentNullException(nameof(deviceReferenceFactory));
            if (timeProvider == null) throw new ArgumentNullException(nameof(timeProvider));
            if (scanningService == null) throw new ArgumentNullException(nameof(scanningService));
            if (portsService == null) throw new ArgumentNullException(nameof(portsService));
            if (statusReporter == null) throw new ArgumentNullException(nameof(statusReporter));
            if (threadControl == null) throw new ArgumentNullException(nameof(threadControl));

            m_commandRunnerService = commandRunnerService;
            m_log = log;
            m_macFilterApplicationService = macFilterApplicationService;
            m_deviceReferenceFactory = deviceReferenceFactory;
            m_timeProvider = timeProvider;
            m_scanningService = scanningService;
            m_portsService = portsService;
            m_statusReporter = statusReporter;
            m_threadControl = threadControl;
        }

        void ReportProgress(string text)
        {
            m_statusReporter.ReportProgress(new StatusProgressEvent(text));
        }

        /// <summary>
        /// Returns true only when every device ends LLDP-enabled with no error message.
        /// ScannedDevice and ScannedPort objects stay in the dictionary across phases and sweeps,
        /// so address sets accumulate rather than being replaced. devicesEnum is copied to an array
        /// because every phase and both catch blocks walk it again.
        /// </summary>
        public async Task<bool> Scan(IEnumerable<IVendorDeviceNode> devicesEnum, TimeSpan? delayTime, Action<ScannedDevice> onIntermediateResult, CancellationToken cancellationToken)
        {
            IVendorDeviceNode[] devices = devicesEnum.ToArray();

            var scannedDevices = new Dictionary<IPAddress, ScannedDevice>();

            try
            {
                if (delayTime.HasValue)
                {
                    // Counts down in steps of at most one second so the progress text is refreshed
                    // each second; for 2.5 s it waits 1, 1, then 0.5 s, showing 2.5 s, 1.5 s and
                    // 0.5 s remaining.
                    TimeSpan remainingDelayTime = delayTime.Value;

                    while (remainingDelayTime > TimeSpan.Zero)
                    {
                        ReportProgress($"Waiting {remainingDelayTime.FormatHumanReadableTimeSpan()} to let LLDP tables stabilize...");

                        TimeSpan waitTime = TimeSpan.FromSeconds(1);

                        if (waitTime > remainingDelayTime) waitTime = remainingDelayTime;

                        await m_threadControl.Delay(waitTime, cancellationToken);

                        remainingDelayTime -= waitTime;
                    }
                }

                ReportProgress("Checking LLDP status on target devices...");
                await CheckLldpStatusOnTargetDevices(scannedDevices, devices, onIntermediateResult, cancellationToken);
                
                // The LLDP error handler marks a device whose query failed as disabled, so this
                // check also catches query failures.
                if (scannedDevices.Values.Any(d => !d.IsLldpEnabled))
                {
                    m_log.Debug("Scanning FDB - LLDP is turned off on one or more devices.");
                    return false;
                }

                ReportProgress("Getting current MAC filter settings from target devices...");
                await GetCurrentMacFilterSettings(scannedDevices, devices, onIntermediateResult, cancellationToken);

                // Any LLDP failure has already returned, so a set ErrorMessage here comes from the
                // MAC filter phase.
                if (scannedDevices.Values.Any(d => d.ErrorMessage != null))
                {
                    m_log.Debug("Scanning FDB - Could not get MAC filter settings from target devices...");
                    return false;
                }

                ReportProgress("Getting port status from target devices...");
                // Runs after the MAC filter phase, so ports carrying filters already exist as
                // MacFilter ports, and the port-status handler only updates their IsEnabled flag.
                await GetPortStatuses(scannedDevices, devices, onIntermediateResult, cancellationToken);

                if (scannedDevices.Values.Any(d => d.ErrorMessage != null))
                {
                    m_log.Debug("Scanning FDB - Could not get port statuses from target devices...");
                    return false;
                }

                // Only cancellation or an exception ends this loop. Sweeps start 100 seconds
                // apart: a 30 s sweep is followed by a 70 s wait, and a sweep longer than 100 s is
                // followed immediately by the next. A failed sweep sets ErrorMessage and a later
                // successful one clears it.
                while (!cancellationToken.IsCancellationRequested)
                {
                    ReportProgress("Polling FDB tables on target devices...");
                    DateTime lastRun = m_timeProvider.UtcNow;

                    await ScanOneSweep(scannedDevices, devices, onIntermediateResult, cancellationToken);

                    TimeSpan timeSinceLastRun = m_timeProvider.UtcNow - lastRun;

                    if (timeSinceLastRun <= TimeSpan.FromSeconds(100))
                    {
                        ReportProgress("Waiting for next scan...");
                        await m_threadControl.Delay(TimeSpan.FromSeconds(100) - timeSinceLastRun, cancellationToken);
                    }
                }

                // Reached when the token is seen between sweeps without a throw; the result
                // reflects each device's latest sweep.
                return EvaluateResults(scannedDevices);
            }
            catch (OperationCanceledException)
            {
                // A device gets a dictionary entry only once one of its continuations has run, so
                // a device with no entry makes the cancelled scan count as failed.
                m_log.Debug($"{nameof(ScanForwardingDatabaseCommand)} was cancelled.");
                return devices.All(d => scannedDevices.ContainsKey(d.IPAddress)) && EvaluateResults(scannedDevices);
            }
            catch (Exception exception)
            {
                // Handles cancellation that arrives wrapped in another exception, the same way as
                // above.
                if (exception.UnpackSingleAggregatedOrSelf() is OperationCanceledException)
                {
                    m_log.Debug($"{nameof(ScanForwardingDatabaseCommand)} was cancelled.");
                    return devices.All(d => scannedDevices.ContainsKey(d.IPAddress)) && EvaluateResults(scannedDevices);
                }

                // Any other failure, including one thrown by a result handler inside a
                // continuation, fails the whole scan.
                m_log.Error($"{nameof(ScanForwardingDatabaseCommand)} failed:", exception);
                return false;
            }
            finally
            {
                // Clears the progress display on every exit path.
                m_statusReporter.ReportProgress(null);
            }
        }

        bool EvaluateResults(IDictionary<IPAddress, ScannedDevice> scannedDevices)
        {
            return scannedDevices.Values.All(d => d.IsLldpEnabled && d.ErrorMessage == null);
        }

        /// <summary>
        /// Starts every device's command before waiting; the returned task faults if any command
        /// fails, while the others still run. Select is lazy, so ports are mapped whenever the
        /// command enumerates them.
        /// </summary>
        public Task Apply(IEnumerable<Device> devices, CancellationToken cancellationToken)
        {
            return Task.WhenAll(
                from d in devices
                select m_commandRunnerService.RunCommand(d.VendorDeviceNode, new ApplyMacFiltersCommand(
                    d.VendorDeviceNode, d.Ports.Select(ToServiceDto), m_log, cancellationToken, m_macFilterApplicationService, m_deviceReferenceFactory))
                );
        }

        DorroZa.Services.TaldeVik.Security.MacFilter.Port ToServiceDto(Port port)
        {
            return new DorroZa.Services.TaldeVik.Security.MacFilter.Port
            {
                IsTrunk = port.IsTrunk,
                PortName = port.PortName,
                IsEnabled = port.IsEnabled,
                Addresses = port.Addresses
            };
        }


        /// <summary>
        /// For each device, runs the command built by commandConstructor and attaches a
        /// continuation that records the outcome. On fault it calls onError and stores the
        /// flattened message; on success it calls onSuccess, clears ErrorMessage and passes the
        /// device to onIntermediateResult. With NotOnCanceled plus the token, a cancelled command,
        /// or cancellation before the continuation starts, leaves the device untouched and makes
        /// the combined task cancelled.
        /// </summary>
        Task RunCommandAndCollectInformation<T>(IDictionary<IPAddress, ScannedDevice> scannedDevices,
            IEnumerable<IVendorDeviceNode> devices,
            Action<ScannedDevice> onIntermediateResult,
            CancellationToken cancellationToken,
            Func<IVendorDeviceNode, ICommand<T>> commandConstructor,
            Action<ScannedDevice, T> onSuccess,
            Action<ScannedDevice, Exception> onError)

        {
            return Task.WhenAll(
                from d in devices
                let _ = new { Task = m_commandRunnerService.RunCommand<T>(d, commandConstructor(d)), Device = d }
                select _.Task.ContinueWith(t =>
                {
                    // Continuations run on the thread pool and can overlap, which is why the
                    // lookup locks the dictionary.
                    ScannedDevice scannedDevice = LookupScannedDevice(scannedDevices, _.Device);

                    if (t.IsFaulted)
                    {
                        onError(scannedDevice, t.Exception);
                        // onError runs before ErrorMessage is set, so it sees the device's
                        // previous value.
                        scannedDevice.ErrorMessage = UnwrapAggregatedExceptionMessage(t.Exception);
                    }
                    else
                    {
                        onSuccess(scannedDevice, t.Result);
                        scannedDevice.ErrorMessage = null;
                        onIntermediateResult(scannedDevice);
                    }
                }, cancellationToken, TaskContinuationOptions.NotOnCanceled, TaskScheduler.Default)
            );
        }

        Task GetPortStatuses(IDictionary<IPAddress, ScannedDevice> scannedDevices, IEnumerable<IVendorDeviceNode> devices, Action<ScannedDevice> onIntermediateResult, CancellationToken cancellationToken)
        {
            return RunCommandAndCollectInformation(scannedDevices, devices, onIntermediateResult, cancellationToken,
                d => new GetPortStatusesCommand(d, m_portsService, cancellationToken, m_deviceReferenceFactory),

                (scannedDevice, portStatuses) =>
                {
                    // Only ports that are disabled or down are recorded. A new port is created as
                    // NonConnected, then its flag is set to the reported Enabled value, so a port
                    // that is enabled but down ends with IsEnabled true. An existing port keeps
                    // its mode and only has IsEnabled overwritten.
                    foreach (KeyValuePair<SingleTaldeVikPortName, PortStatus> disabledPort in portStatuses.Where(kvp => !kvp.Value.Enabled || !kvp.Value.Up))
                    {
                        LookupScannedPort(scannedDevice, disabledPort.Key, ConnectionMode.NonConnected, isEnabled: false).IsEnabled = disabledPort.Value.Enabled;
                    }
                },

                (scannedDevice, exception) => m_log.WarnFormat("Exception while trying to get port statuses from {0}: {1}", scannedDevice.IpAddress, exception.UnpackSingleAggregatedOrSelf()));
        }

        Task GetCurrentMacFilterSettings(IDictionary<IPAddress, ScannedDevice> scannedDevices, IEnumerable<IVendorDeviceNode> devices, Action<ScannedDevice> onIntermediateResult, CancellationToken cancellationToken)
        {
            return RunCommandAndCollectInformation(scannedDevices, devices, onIntermediateResult, cancellationToken,
                d => new GetMacFilterSettingsCommand(d, m_log, m_macFilterApplicationService, cancellationToken, m_deviceReferenceFactory),

                (scannedDevice, macFilters) => {
                    foreach (KeyValuePair<SingleTaldeVikPortName, List<MacAddressWildcard>> macFilter in macFilters.MacFiltersPerPort)
                    {
                        // Each filtered port is created as an enabled MacFilter port, and its
                        // configured addresses are added to the scanned set.
                        ScannedPort scannedPort = LookupScannedPort(scannedDevice, macFilter.Key, ConnectionMode.MacFilter, isEnabled: true);

                        foreach (MacAddressWildcard addr in macFilter.Value) scannedPort.ScannedAddresses.Add(addr);
                    }
                },

                (scannedDevice, exception) => m_log.WarnFormat("Exception while trying to get MAC filter configuration from {0}: {1}", scannedDevice.IpAddress, exception.UnpackSingleAggregatedOrSelf()));
        }

        Task CheckLldpStatusOnTargetDevices(IDictionary<IPAddress, ScannedDevice> scannedDevices, IEnumerable<IVendorDeviceNode> devices, Action<ScannedDevice> onIntermediateResult, CancellationToken cancellationToken)
        {
            return RunCommandAndCollectInformation(scannedDevices, devices, onIntermediateResult, cancellationToken,
                d => new GetLldpStatusCommand(d, m_log, m_scanningService, cancellationToken, m_deviceReferenceFactory),

                (scannedDevice, isLldpEnabled) => {
                    scannedDevice.IsLldpEnabled = isLldpEnabled;
                },
            
                (scannedDevice, exception) => {
                    // The helper's failure branch does not report intermediate results, so this
                    // handler does it. The callback runs before IsLldpEnabled is set to false and
                    // before ErrorMessage is stored.
                    onIntermediateResult(scannedDevice);
                    m_log.WarnFormat("Exception while trying to get LLDP status from {0}: {1}", scannedDevice.IpAddress, exception.UnpackSingleAggregatedOrSelf());
                    scannedDevice.IsLldpEnabled = false;
                });
        }

        Task ScanOneSweep(IDictionary<IPAddress, ScannedDevice> scannedDevices, IEnumerable<IVendorDeviceNode> devices, Action<ScannedDevice> onIntermediateResult, CancellationToken cancellationToken)
        {
            return RunCommandAndCollectInformation(scannedDevices, devices, onIntermediateResult, cancellationToken,
                d => new ScanForwardingDatabaseCommand(d, m_log, m_scanningService, cancellationToken, m_deviceReferenceFactory),

                (scannedDevice, fdb) => {
                    // Gives every vendor port a ScannedPort, even one with no learned addresses.
                    AddUnusedPorts(fdb, scannedDevice.DeviceModel);

                    foreach (ForwardingDatabaseDeviceInfo.FdbPortDetail protDetail in fdb.Entries)
                    {
                        // The mode and enabled flag apply only when the port is new. A port first
                        // created as NonConnected keeps that mode in later sweeps, while its
                        // addresses still accumulate.
                        ScannedPort scannedPort = LookupScannedPort(scannedDevice, protDetail.IfIndex, protDetail.ConnectionMode, true);

                        foreach (MacAddressWildcard addr in protDetail.FdbAddresses) scannedPort.ScannedAddresses.Add(addr);
                    }
                },

                (scannedDevice, exception) => m_log.WarnFormat("Exception while trying to get FDB from {0}: {1}", scannedDevice.IpAddress, exception.UnpackSingleAggregatedOrSelf()));
        }

        /// <summary>
        /// Creates the entry the first time an IP address is seen and refreshes the identity fields
        /// from the node on every call. DeviceModel is set only on creation, so nodes sharing an IP
        /// share one entry and its first model.
        /// </summary>
        ScannedDevice LookupScannedDevice(IDictionary<IPAddress, ScannedDevice> scannedDevices, IVendorDeviceNode device)
        {
            lock (scannedDevices)
            {
                if (!scannedDevices.TryGetValue(device.IPAddress, out ScannedDevice scd))
                {
                    scannedDevices.Add(device.IPAddress, scd = new ScannedDevice {DeviceModel = device});
                }

                scd.IpAddress = device.IPAddress;
                scd.HostName = device.Hostname;
                scd.ChassisId = device.ChassisId;
                scd.Location = device.Location;

                return scd;
            }
        }

        /// <summary>
        /// Maps an interface index to a port name via the device model. Single throws if no port or
        /// more than one port has that index, which faults the continuation and so the whole phase.
        /// </summary>
        ScannedPort LookupScannedPort(ScannedDevice scannedDevice, uint ifIndex, ConnectionMode connectionMode, bool isEnabled)
        {
            return LookupScannedPort(scannedDevice,
                (SingleTaldeVikPortName)scannedDevice.DeviceModel.Ports.OfType<IVendorPort>().Single(p => p.InterfaceIndex == ifIndex).Name,
                connectionMode, isEnabled);
        }

        /// <summary>
        /// Returns the existing port with that name, or appends a new one with an empty address
        /// set; connectionMode and isEnabled affect only a newly created port.
        /// </summary>
        ScannedPort LookupScannedPort(ScannedDevice scannedDevice, SingleTaldeVikPortName portName, ConnectionMode connectionMode, bool isEnabled)
        {
            ScannedPort port = scannedDevice.Ports.SingleOrDefault(p => Equals(p.PortName, portName));

            if (port == null)
            {
                scannedDevice.Ports.Add(port = new ScannedPort(portName,
                    new HashSet<MacAddressWildcard>(), connectionMode, isEnabled));
            }

            return port;
        }

        /// <summary>
        /// Modifies the sweep result in place by appending an empty NonConnected entry for each
        /// vendor port whose interface index has no entry. For example, ports 1–3 with FDB entries
        /// only for port 2 gain entries for 1 and 3.
        /// </summary>
        void AddUnusedPorts(ForwardingDatabaseDeviceInfo fdbInfo, IVendorDeviceNode networkNode)
        {
            foreach (IVendorPort port in networkNode.Ports.OfType<IVendorPort>())
            {
                if (fdbInfo.Entries.All(e => e.IfIndex != port.InterfaceIndex))
                {
                    fdbInfo.Entries.Add(new ForwardingDatabaseDeviceInfo.FdbPortDetail
                    {
                        ConnectionMode = ConnectionMode.NonConnected,
                        IfIndex = (uint)port.InterfaceIndex,
                        FdbAddresses = new List<MacAddressWildcard>()
                    });
                }
            }
        }

        /// <summary>
        /// Flattens nested AggregateExceptions into a comma-separated list of leaf messages;
        /// Aggregate(Aggregate(A, B), C) gives "A, B, C". A non-aggregate exception yields its own
        /// Message.
        /// </summary>
        string UnwrapAggregatedExceptionMessage(Exception exception)
        {
            if (!(exception is AggregateException)) return exception.Message;

            var sb = new StringBuilder();

            UnwrapAggregatedExceptionMessage(sb, (AggregateException)exception);

            return sb.ToString();
        }

        /// <summary>
        /// Each inner exception goes through the single-argument overload, which recurses for
        /// nested aggregates. A comma is added before each one once text is present.
        /// </summary>
        void UnwrapAggregatedExceptionMessage(StringBuilder sb, AggregateException exception)
        {
            foreach (Exception innerException in exception.InnerExceptions)
            {
                if (sb.Length > 0) sb.Append(", ");

                sb.Append(UnwrapAggregatedExceptionMessage(innerException));
            }
        }
    }
}
