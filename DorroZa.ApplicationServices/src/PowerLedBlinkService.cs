/*
 * Keeps a background loop running for the one selected vendor device, sending an authenticated GET
 * for its web root about every 10.5 seconds until cancelled; BlinkSelectedDevice starts this loop.
 * Only one loop is tracked at a time. Starting a new one cancels the previous one, and any change
 * in the selection cancels it too, through the handler subscribed in the constructor.
 * CanBlinkSelectedDevice reports whether the current selection meets the preconditions
 * BlinkSelectedDevice relies on.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using log4net;
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services;
using VendorBranding;

namespace DorroZa.ApplicationServices
{
    public class PowerLedBlinkService : IPowerLedBlinkService
    {
        private readonly ISelectionService m_selectionService;
        private readonly IDorroZaHttpSessionFactory m_dorroZaHttpSessionFactory;
        private readonly ILog m_log;
        private readonly ITimeProvider m_timeProvider;
        private readonly IThreadControl m_threadControl;
        private readonly IVendor m_vendor;
        private readonly IDeviceDescriptionFactory m_deviceDescriptionFactory;
        private CancellationTokenSource m_cancellationTokenSource;
        private Task m_blinkTask;

        public PowerLedBlinkService(ISelectionService selectionService, IDorroZaHttpSessionFactory dorroZaHttpSessionFactory, ILog log, ITimeProvider timeProvider, IThreadControl threadControl, IVendor vendor, IDeviceDescriptionFactory deviceDescriptionFactory)
        {
            if (selectionService == null) throw new ArgumentNullException("selectionService");
            if (dorroZaHttpSessionFactory == null) throw new ArgumentNullException("dorroZaHttpSessionFactory");
            if (log == null) throw new ArgumentNullException("log");
            if (timeProvider == null) throw new ArgumentNullException("timeProvider");
            if (threadControl == null) throw new ArgumentNullException("threadControl");
            if (vendor == null) throw new ArgumentNullException("vendor");
            if (deviceDescriptionFactory == null) throw new ArgumentNullException("deviceDescriptionFactory");

            m_selectionService = selectionService;
            m_dorroZaHttpSessionFactory = dorroZaHttpSessionFactory;
            m_log = log;
            m_timeProvider = timeProvider;
            m_threadControl = threadControl;
            m_vendor = vendor;
            m_deviceDescriptionFactory = deviceDescriptionFactory;

            // Subscribed here, so every selection change reaches OnSelectionChanged and stops the
            // current loop.
            selectionService.SelectedNetworkNodesChanged += OnSelectionChanged;
        }

        public bool CanBlinkSelectedDevice
        {
            get
            {
                // Both counts are needed. The first rejects selections with more than one node of
                // any kind, and the second requires that single node to be a vendor device, so the
                // Single() calls cannot throw. The && chain runs the capability lookup only when
                // both counts hold.
                return m_selectionService.SelectedNetworkNodesAs<INetworkNode>().Count() == 1
                    && m_selectionService.SelectedNetworkNodesAs<IVendorDeviceNode>().Count() == 1
                    && m_vendor.Devices.Capabilities.SupportsPowerLedBlinking(m_deviceDescriptionFactory.Create(
                        m_selectionService.SelectedNetworkNodesAs<IVendorDeviceNode>().Single()));
            }
        }

        public void BlinkSelectedDevice()
        {
            // Single() throws unless exactly one vendor device is selected, so callers are
            // expected to check CanBlinkSelectedDevice first. The previous loop is cancelled first
            // so the fields refer only to the newest loop.
            CancelAnyBlinkTask();
            StartBlinking(m_selectionService.SelectedNetworkNodesAs<IVendorDeviceNode>().Single());
        }

        private void StartBlinking(IVendorDeviceNode device)
        {
            try
            {
                // A new source for each loop; CancelAnyBlinkTask disposes it.
                m_cancellationTokenSource = new CancellationTokenSource();
                CancellationToken cancellationToken = m_cancellationTokenSource.Token;
                m_blinkTask = Task.Factory.StartNew(async () =>
                    {
                        // The session is created inside the background work and logs in as admin
                        // with the device's effective admin password.
                        IDorroZaHttpClient client = m_dorroZaHttpSessionFactory.CreateAuthSession(device.WebUrl, "admin", device.EffectiveAdminPassword);

                        var waitTimeBetweenRequests = TimeSpan.FromSeconds(10.5);
                        while (!cancellationToken.IsCancellationRequested)
                        {
                            DateTime t0 = m_timeProvider.UtcNow;
                            await client.GetAsync("/", cancellationToken);
                            TimeSpan taskExecutionTime = m_timeProvider.UtcNow - t0;
                            // Paces the loop to one request start every 10.5 seconds. A request
                            // that takes 2 seconds is followed by an 8.5 second sleep, while one
                            // that takes 12 seconds is followed immediately by the next. The sleep
                            // is given the token as well.
                            if (taskExecutionTime < waitTimeBetweenRequests)
                            {
                                m_threadControl.Sleep(waitTimeBetweenRequests - taskExecutionTime, cancellationToken);
                            }
                        }
                    }, cancellationToken, TaskCreationOptions.LongRunning, TaskScheduler.Default)
                    .ContinueWith(t =>
                    {
                        // Only faults are logged; normal completion is silent.
                        if (t.Exception != null)
                        {
                            m_log.Error("LED blink task failed to end properly", t.Exception);
                        }
                    }, cancellationToken);
            }
            catch(Exception e)
            {
                // Clears the source so the service returns to its state with no loop.
                m_log.Error("LED blink task failed to start properly", e);
                m_cancellationTokenSource.Dispose();
                m_cancellationTokenSource = null;
            }
        }

        private void CancelAnyBlinkTask()
        {
            // Acts only when a loop was started. It signals the token, which the loop checks
            // before each request, then disposes and clears both fields so the next start
            // allocates new ones.
            if (m_blinkTask != null)
            {
                m_cancellationTokenSource.Cancel();
                m_cancellationTokenSource.Dispose();
                m_cancellationTokenSource = null;
                m_blinkTask = null;
            }
        }

        private void OnSelectionChanged(System.Collections.Generic.IEnumerable<INetworkNode> @new)
        {
            CancelAnyBlinkTask();
        }
    }
}
