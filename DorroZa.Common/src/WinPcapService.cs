/*
 * Shares one set of live pcap capture sessions among many subscribers. The constructor checks the
 * npf driver service once. Start hooks interface-change notifications and launches a background
 * thread, which lists capture devices, keeps those matching an up IPv4 adapter and signals
 * readiness. Callers acquire handles that each add a filter and a packet handler. The thread
 * starts capturing only once a handle exists, ORs every handle's filter into one filter per
 * device, reapplies it when handles change, and on interface changes diffs the device list to open
 * new adapters and close removed ones.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.ServiceProcess;
using System.Threading;
using log4net;
using SharpPcap;
using SharpPcap.LibPcap;

namespace DorroZa.Common
{
    public class WinPcapService : IWinPcapService, IDisposable
    {
        private readonly ILog m_log;
        private readonly ILocalInterface m_localInterfaceService;
        private Thread m_backgroundInterfaceMonitorThread;

        /// <summary>
        /// Tracked adapters keyed by pcap device name; NetworkInterfaces reads it under its own
        /// lock, while only the background thread adds or removes entries.
        /// </summary>
        private readonly IDictionary<string, INetworkInterface> m_capturingDevices;
        /// <summary>
        /// This field and the next are scratch sets, rebuilt by RefreshDeviceList on each interface
        /// change and then merged into m_capturingDevices.
        /// </summary>
        private readonly IDictionary<string, INetworkInterface> m_newDevices;
        private readonly IDictionary<string, INetworkInterface> m_removedDevices;
        /// <summary>
        /// Guards m_serviceHandles; it is also held while filters are built and while every packet
        /// handler runs.
        /// </summary>
        private readonly object m_lock;

        /// <summary>
        /// m_dieEvent asks the thread to exit. The next two are manual-reset, so once set they
        /// release every caller waiting in WaitForDeviceListCapture.
        /// </summary>
        private readonly ManualResetEvent m_dieEvent;
        private readonly ManualResetEvent m_deviceListCaptured;
        private readonly ManualResetEvent m_pcapFailed;
        /// <summary>
        /// Both auto-reset events wake the background thread once per signal, so several rapid Sets
        /// before it wakes collapse into one pass.
        /// </summary>
        private readonly AutoResetEvent m_interfacesChangedEvent;

        private readonly AutoResetEvent m_serviceHandlesChanged;
        private readonly IList<WinPcapServiceHandle> m_serviceHandles;

        public WinPcapService(ILog log, ILocalInterface localInterfaceService)
        {
            if (log == null) throw new ArgumentNullException(nameof(log));
            if (localInterfaceService == null) throw new ArgumentNullException(nameof(localInterfaceService));

            // Finds the npf driver service by name, ignoring case, and SingleOrDefault throws if
            // more than one matches; PcapStatus is fixed here and never rechecked.
            var npf = ServiceController.GetDevices()
                .SingleOrDefault(s => string.Compare(s.ServiceName, "npf", StringComparison.OrdinalIgnoreCase) == 0);
            if (npf == null)
                PcapStatus = PcapStatus.NotInstalled;
            else if (npf.Status != ServiceControllerStatus.Running)
                PcapStatus = PcapStatus.NotRunning;
            else
                PcapStatus = PcapStatus.Ok;

            m_log = log;
            m_localInterfaceService = localInterfaceService;

            m_capturingDevices = new Dictionary<string, INetworkInterface>();
            m_newDevices = new Dictionary<string, INetworkInterface>();
            m_removedDevices = new Dictionary<string, INetworkInterface>();
            m_lock = new object();
            m_dieEvent = new ManualResetEvent(false);
            m_deviceListCaptured = new ManualResetEvent(false);
            m_pcapFailed = new ManualResetEvent(false);
            m_interfacesChangedEvent = new AutoResetEvent(false);
            m_serviceHandlesChanged = new AutoResetEvent(false);
            m_serviceHandles = new List<WinPcapServiceHandle>();
        }

        public void Start()
        {
            // Without a running driver Start does nothing, so the thread stays null and
            // AcquireServiceHandle later throws InvalidOperationException.
            if (PcapStatus != PcapStatus.Ok)
                return;

            // Clearing both events makes callers wait for this run's device scan rather than a
            // previous result.
            m_deviceListCaptured.Reset();
            m_pcapFailed.Reset();

            // Subscribing before the thread starts means a change during the initial scan still
            // leaves m_interfacesChangedEvent set for the wait loops.
            m_localInterfaceService.ChangeEvent += OnInterfaceChange;
            m_backgroundInterfaceMonitorThread = new Thread(BackgroundInterfaceMonitorEntryPoint);
            try
            {
                m_backgroundInterfaceMonitorThread.Start();
            }
            catch (Exception ex)
            {
                m_log.Error("Failed to start background interface monitor thread in WinPcap service.", ex);
                m_backgroundInterfaceMonitorThread = null;
                // Setting m_pcapFailed makes callers blocked in WaitForDeviceListCapture throw
                // instead of waiting forever.
                m_pcapFailed.Set();
                throw;
            }
        }

        public void Stop()
        {
            // Null means Start never ran, skipped on a bad driver status, or failed to launch the
            // thread.
            if (m_backgroundInterfaceMonitorThread == null)
                return;

            m_localInterfaceService.ChangeEvent -= OnInterfaceChange;
            m_dieEvent.Set();
            // Blocks until the thread's finally block has closed every capture.
            m_backgroundInterfaceMonitorThread.Join();
        }

        public PcapStatus PcapStatus { get; }

        /// <summary>
        /// Blocks until the initial scan finishes or fails, then adds the handle under the lock and
        /// wakes the thread to rebuild filters; disposing the handle removes it again.
        /// </summary>
        public IWinPcapServiceHandle AcquireServiceHandle(string filterString, Action<CaptureEventArgs> packetHandler)
        {
            if (m_backgroundInterfaceMonitorThread == null)
                throw new InvalidOperationException("Start service first.");

            WaitForDeviceListCapture();

            lock (m_lock)
            {
                var handle = new WinPcapServiceHandle(this, filterString, packetHandler);
                m_serviceHandles.Add(handle);
                m_serviceHandlesChanged.Set();

                return handle;
            }
        }

        private void WaitForDeviceListCapture()
        {
            // Index 0 means the scan finished and index 1 means failure. The failure event is
            // still polled after index 0 because the thread can fail later while
            // m_deviceListCaptured stays set.
            var index = WaitHandle.WaitAny(new WaitHandle[] { m_deviceListCaptured, m_pcapFailed });
            if (index == 1 || m_pcapFailed.WaitOne(0))
                throw new InvalidOperationException("WinPCAP failed. Please see logs for more information.");
        }

        /// <summary>
        /// Works like the string overload, but the filter is computed separately for each adapter,
        /// so it can differ per interface.
        /// </summary>
        public IWinPcapServiceHandle AcquireServiceHandle(Func<INetworkInterface, string> getFilterString, Action<CaptureEventArgs> packetHandler)
        {
            if (m_backgroundInterfaceMonitorThread == null)
                throw new InvalidOperationException("Start service first.");

            WaitForDeviceListCapture();

            lock (m_lock)
            {
                var handle = new WinPcapServiceHandle(this, getFilterString, packetHandler);
                m_serviceHandles.Add(handle);
                m_serviceHandlesChanged.Set();

                return handle;
            }
        }

        /// <summary>
        /// Called from the handle's Dispose; the woken thread closes all captures if this was the
        /// last handle.
        /// </summary>
        internal void ReleaseServiceHandle(WinPcapServiceHandle handle)
        {
            lock (m_lock)
            {
                m_serviceHandles.Remove(handle);
                m_serviceHandlesChanged.Set();
            }
        }

        public void Dispose()
        {
            // Stop runs first so the thread has exited before the events it waits on are disposed.
            Stop();
            m_dieEvent.Dispose();
            m_interfacesChangedEvent.Dispose();
            m_deviceListCaptured.Dispose();
            m_pcapFailed.Dispose();
        }

        public IEnumerable<INetworkInterface> NetworkInterfaces
        {
            get
            {
                // Throws if the thread has failed; ToArray returns a snapshot, so callers
                // enumerate without holding the lock.
                WaitForDeviceListCapture();

                lock (m_capturingDevices)
                {
                    return m_capturingDevices.Values.ToArray();
                }
            }
        }

        private void BackgroundInterfaceMonitorEntryPoint()
        {
            m_log.Debug("WinPcap service background thread starting...");

            try
            {
                // SharpPcap's shared device list is passed on to RefreshDeviceList, which
                // refreshes it in place.
                var devices = CaptureDeviceList.Instance;
                lock (m_capturingDevices)
                {
                    foreach (var device in devices)
                    {
                        var libPcapDevice = device as LibPcapLiveDevice;
                        if (libPcapDevice != null)
                        {
                            var networkInterface = FindActiveNetworkInterface(libPcapDevice);
                            if (networkInterface != null)
                            {
                                // Add throws on a repeated device name, which ends the thread
                                // through the outer catch.
                                m_capturingDevices.Add(libPcapDevice.Name, networkInterface);
                            }
                        }
                    }
                }
                // Set only after the lock is released, so NetworkInterfaces never sees a partly
                // filled initial set.
                m_deviceListCaptured.Set();

                m_log.Debug("WinPcap service is ready for action.");

                try
                {
                    // False means Stop was requested before any handle arrived, and the finally
                    // block still runs.
                    if (!WaitForServiceHandles(devices))
                        return;
                    StartCapture(m_capturingDevices.Values);
                    var waitHandles = new WaitHandle[] { m_interfacesChangedEvent, m_dieEvent, m_serviceHandlesChanged };

                    while (true)
                    {
                        // WaitAny returns the lowest signalled index, so a pending interface
                        // change is handled before a pending die request.
                        var waitHandle = waitHandles[WaitHandle.WaitAny(waitHandles)];
                        if (waitHandle == m_dieEvent)
                        {
                            break;
                        }

                        if (waitHandle == m_serviceHandlesChanged)
                        {
                            // Filters are swapped on open devices in place. If the last handle was
                            // released, every capture is closed and the thread idles in
                            // WaitForServiceHandles until a handle or a die request arrives.
                            if (!ReInitializeFilters(m_capturingDevices.Values))
                            {
                                StopCapture(m_capturingDevices.Values);
                                if (!WaitForServiceHandles(devices))
                                    return;
                                StartCapture(m_capturingDevices.Values);
                            }
                        }
                        else
                        {
                            // New adapters start capturing before they join the dictionary, and
                            // removed ones leave it before their capture is closed.
                            RefreshDeviceList(devices);
                            StartCapture(m_newDevices.Values);
                            lock (m_capturingDevices)
                            {
                                foreach (var newDevice in m_newDevices)
                                {
                                    m_capturingDevices.Add(newDevice.Key, newDevice.Value);
                                }

                                foreach (var removedDevice in m_removedDevices)
                                {
                                    m_capturingDevices.Remove(removedDevice.Key);
                                }
                            }
                            StopCapture(m_removedDevices.Values);
                        }
                    }
                }
                finally
                {
                    // Runs on exit, on early return and on exception, so adapters are closed
                    // before the outer catch reports failure.
                    StopCapture(m_capturingDevices.Values);
                }
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("WinPcap service background thread failed: {0}", ex);
                // Later WaitForDeviceListCapture calls, including through NetworkInterfaces, now
                // throw.
                m_pcapFailed.Set();
                return;
            }
            finally
            {
                // Logged on every exit path of the thread.
                m_log.Debug("WinPcap service background thread starting...");
            }
        }

        /// <summary>
        /// Returns true at once if handles exist. Otherwise it blocks, applying interface changes
        /// while idle, until a handle is added (true) or a die request arrives (false). A
        /// handles-changed signal from a release that leaves zero handles just loops again.
        /// </summary>
        private bool WaitForServiceHandles(CaptureDeviceList captureDeviceList)
        {
            lock (m_lock)
            {
                if (m_serviceHandles.Count > 0)
                    return true;
            }

            var hasAnyHandle = false;
            while (!hasAnyHandle)
            {
                // The die event comes first in the array, so it wins when several events are
                // signalled together.
                var waitHandles = new WaitHandle[] { m_dieEvent, m_serviceHandlesChanged, m_interfacesChangedEvent };
                var waitHandle = waitHandles[WaitHandle.WaitAny(waitHandles)];
                if (waitHandle == m_dieEvent)
                {
                    return false;
                }

                if (waitHandle == m_interfacesChangedEvent)
                {
                    // Applies the new and removed sets to the dictionary while idle; no adapter
                    // is capturing here.
                    RefreshDeviceList(captureDeviceList);
                    lock (m_capturingDevices)
                    {
                        foreach (var newDevice in m_newDevices)
                        {
                            m_capturingDevices.Add(newDevice.Key, newDevice.Value);
                        }

                        foreach (var removedDevice in m_removedDevices)
                        {
                            m_capturingDevices.Remove(removedDevice.Key);
                        }
                    }
                }
                else
                {
                    lock (m_lock)
                    {
                        if (m_serviceHandles.Count > 0)
                            hasAnyHandle = true;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// The interface list is ignored, and the background thread rescans pcap devices itself.
        /// </summary>
        private void OnInterfaceChange(IList<InterfaceDescriptor> listOfInterfaces)
        {
            m_interfacesChangedEvent.Set();
        }

        /// <summary>
        /// Diffs by pcap device name. A device is new if it is listed now, not tracked, and maps to
        /// an up IPv4 adapter; it is removed if it is tracked but no longer listed. An exception is
        /// logged and leaves whatever partial sets were built so far.
        /// </summary>
        private void RefreshDeviceList(CaptureDeviceList captureDeviceList)
        {
            m_newDevices.Clear();
            m_removedDevices.Clear();

            try
            {
                captureDeviceList.Refresh();
                // ToDictionary throws on duplicate names, and that is caught and logged below.
                var currentDevices = captureDeviceList.ToDictionary(d => d.Name, d => d);

                foreach (var device in currentDevices)
                {
                    if (!m_capturingDevices.ContainsKey(device.Key))
                    {
                        var libPcapDevice = device.Value as LibPcapLiveDevice;
                        if (libPcapDevice != null)
                        {
                            var networkInterface = FindActiveNetworkInterface(libPcapDevice);
                            if (networkInterface != null)
                            {
                                m_newDevices.Add(device.Key, networkInterface);
                            }
                        }
                    }
                }

                foreach (var device in m_capturingDevices)
                {
                    if (!currentDevices.ContainsKey(device.Key))
                    {
                        m_removedDevices.Add(device.Key, device.Value);
                    }
                }
            }
            catch (Exception ex)
            {
                m_log.ErrorFormat("Failed to refresh capture device list: {0}", ex);
            }
        }

        /// <summary>
        /// Returns false when no handles remain, telling the caller to close the captures rather
        /// than keep the empty filter just applied.
        /// </summary>
        private bool ReInitializeFilters(IEnumerable<INetworkInterface> networkInterfaces)
        {
            lock (m_lock)
            {
                foreach (var networkInterface in networkInterfaces)
                {
                    // The filter is rebuilt per adapter because function-based handles can return
                    // different text for each interface.
                    networkInterface.Device.Filter = BuildFilterFromServiceHandles(networkInterface);
                }

                return m_serviceHandles.Any();
            }
        }

        private void StartCapture(IEnumerable<INetworkInterface> networkInterfaces)
        {
            foreach (var networkInterface in networkInterfaces)
            {
                // Order per device: subscribe, open in promiscuous mode, apply the combined
                // filter, then start capturing.
                networkInterface.Device.OnPacketArrival +=
                    OnPacketArrival;
                networkInterface.Device.Open(DeviceModes.Promiscuous);
                networkInterface.Device.Filter = BuildFilterFromServiceHandles(networkInterface);
                networkInterface.Device.StartCapture();
            }
        }

        private void StopCapture(IEnumerable<INetworkInterface> networkInterfaces)
        {
            foreach (var networkInterface in networkInterfaces)
            {
                // Each device is stopped inside its own try, so one failure does not leave the
                // others capturing.
                try
                {
                    networkInterface.Device.OnPacketArrival -=
                        OnPacketArrival;
                    networkInterface.Device.StopCapture();
                    networkInterface.Device.Close();
                }
                catch (Exception ex)
                    {
                    m_log.ErrorFormat("Failed to stop capturing packets from device {0}: {1}",
                        networkInterface.Device.Description, ex);
                }
            }
        }

        /// <summary>
        /// Wraps each handle's filter in parentheses and joins them with ||, so "tcp port 80" and
        /// "udp" give "(tcp port 80) || (udp)". The monitor lock is reentrant, so calling this
        /// under m_lock from ReInitializeFilters is fine.
        /// </summary>
        private string BuildFilterFromServiceHandles(INetworkInterface networkInterface)
        {
            lock (m_lock)
            {
                return string.Join(" || ", m_serviceHandles.Select(h => $"({h.GetFilterString(networkInterface)})"));
            }
        }

        /// <summary>
        /// Every handle receives every packet that passes the combined filter, so handlers must do
        /// their own matching. A throwing handler is logged and the rest still run. Because m_lock
        /// is held, acquiring or releasing a handle waits while handlers run.
        /// </summary>
        private void OnPacketArrival(object sender, PacketCapture e)
        {
            lock (m_lock)
            {
                foreach (var serviceHandle in m_serviceHandles)
                {
                    try
                    {
                        serviceHandle.PacketHandler(new CaptureEventArgs(e));
                    }
                    catch (Exception ex)
                    {
                        m_log.ErrorFormat("Packet handler threw an exception: {0}", ex);
                    }
                }
            }
        }

        private NetworkInterface FindActiveNetworkInterface(LibPcapLiveDevice device)
        {
            // Pairs the pcap device with the adapter whose Id ends its name; SingleOrDefault
            // throws if more than one adapter matches.
            var netInterface = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces()
                .SingleOrDefault(@if => device.Name.EndsWith(@if.Id));

            // With no match the null-conditional yields null, which is not Up, so null is returned
            // as well.
            if (netInterface?.OperationalStatus != OperationalStatus.Up)
                return null;
            // Takes the first non-loopback IPv4 unicast address and pairs it with its mask to form
            // the CIDR address.
            var uaInfo = netInterface.GetIPProperties().UnicastAddresses.FirstOrDefault(ua =>
                !IPAddress.IsLoopback(ua.Address) && ua.Address.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork);
            if (uaInfo == null)
                return null;

            return new NetworkInterface(device, new CidrAddress(uaInfo.Address, uaInfo.IPv4Mask));
        }
    }

    /// <summary>
    /// One subscriber's registration, holding either a fixed filter string or a per-interface
    /// filter function plus the packet handler; disposing it unregisters it from the service.
    /// Exactly one of the two filter fields is set, by whichever constructor ran.
    /// </summary>
    internal class WinPcapServiceHandle : IWinPcapServiceHandle, IDisposable
    {
        private readonly WinPcapService m_winPcapService;
        private readonly string m_filterString;
        private readonly Func<INetworkInterface, string> m_getFilterString;

        internal WinPcapServiceHandle(WinPcapService winPcapService, string filterString, Action<CaptureEventArgs> packetHandler)
        {
            if (winPcapService == null) throw new ArgumentNullException("winPcapService");
            if (filterString == null) throw new ArgumentNullException("filterString");
            if (packetHandler == null) throw new ArgumentNullException("packetHandler");

            m_winPcapService = winPcapService;
            m_filterString = filterString;

            PacketHandler = packetHandler;
        }

        internal WinPcapServiceHandle(WinPcapService winPcapService, Func<INetworkInterface, string> getFilterString, Action<CaptureEventArgs> packetHandler)
        {
            if (winPcapService == null) throw new ArgumentNullException("winPcapService");
            if (getFilterString == null) throw new ArgumentNullException("getFilterString");
            if (packetHandler == null) throw new ArgumentNullException("packetHandler");

            m_winPcapService = winPcapService;
            m_getFilterString = getFilterString;

            PacketHandler = packetHandler;
        }

        public void Dispose()
        {
            m_winPcapService.ReleaseServiceHandle(this);
        }

        public IWinPcapService Service
        {
            get { return m_winPcapService; }
        }

        public Action<CaptureEventArgs> PacketHandler { get; }

        public string GetFilterString(INetworkInterface networkInterface)
        {
            // The function takes precedence when present, and its result is used as returned.
            if (m_getFilterString != null)
                return m_getFilterString(networkInterface);
            return m_filterString;
        }
    }
}
