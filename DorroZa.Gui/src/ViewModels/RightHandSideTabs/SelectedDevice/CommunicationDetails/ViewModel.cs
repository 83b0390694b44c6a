/*
 * Shows communication details for the port picked in the communication summary, and polls that
 * port again and again while not paused. A port-selected message cancels any running query and
 * clears Data. If the message carries a port and polling is not paused, a new query is then
 * started through the command runner. Each query's continuation runs on the UI task scheduler and
 * stores the result in Data; when a refresh interval is set, it waits that long and starts the
 * next query. Only one Query is current at a time, and replacing it disposes the old one so that
 * its pending callbacks return without effect.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading.Tasks;
using GalaSoft.MvvmLight.Messaging;
using log4net;
using DorroZa.Commands;
using DorroZa.Common;
using DorroZa.Gui.ViewModels.BottomTabs.CommunicationSummary;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.SelectedDevice.CommunicationDetails
{
    public class ViewModel : WeViewModelBase, IViewModel
    {
        private IPort m_observedPort;
        private readonly IUIThreadSynchronizer m_uiThreadSynchronizer;
        private readonly IGetCommunicationDetailsCommandFactory m_getCommunicationDetailsCommandFactory;
        private readonly ILog m_log;
        private readonly ICommandRunnerService m_commandRunnerService;
        /// <summary>
        /// The query whose callbacks may still act. It stays set after the request completes, and
        /// only CancelQuery clears it, so StartQuery's early return means a new query always needs
        /// CancelQuery first.
        /// </summary>
        private Query m_currentQuery;

        public Data Data { get; } = new Data();

        /// <summary>
        /// Starts true and is false only while a command is running.
        /// </summary>
        private bool m_isIdle = true;

        [SuppressMessage("ReSharper", "RedundantArgumentDefaultValue")]
        public ViewModel(IMessenger messenger,
                         IUIThreadSynchronizer uiThreadSynchronizer,
                         ITimerFactory timerFactory,
                         IGetCommunicationDetailsCommandFactory getCommunicationDetailsCommandFactory,
                         ILog log,
                         ICommandRunnerService commandRunnerService)
        {
            if (messenger == null) throw new ArgumentNullException(nameof(messenger));
            if (uiThreadSynchronizer == null) throw new ArgumentNullException(nameof(uiThreadSynchronizer));
            if (timerFactory == null) throw new ArgumentNullException(nameof(timerFactory));
            if (getCommunicationDetailsCommandFactory == null) throw new ArgumentNullException(nameof(getCommunicationDetailsCommandFactory));
            if (log == null) throw new ArgumentNullException(nameof(log));
            if (commandRunnerService == null) throw new ArgumentNullException(nameof(commandRunnerService));

            m_uiThreadSynchronizer = uiThreadSynchronizer;
            m_getCommunicationDetailsCommandFactory = getCommunicationDetailsCommandFactory;
            m_log = log;
            m_commandRunnerService = commandRunnerService;
            messenger.Register<CommunicationSummaryPortSelected>(this, OnCommunicationSummaryPortSelected);
        }

        public bool IsIdle
        {
            get { return m_isIdle; }
            private set
            {
                if (m_isIdle == value) return;

                m_isIdle = value;
                RaisePropertyChanged(() => IsIdle);
            }
        }

        /// <summary>
        /// Has no setter of its own, so OnCommunicationSummaryPortSelected raises change
        /// notifications for all properties after it changes the observed port.
        /// </summary>
        public bool IsValid => m_observedPort != null;

        private void OnCommunicationSummaryPortSelected(CommunicationSummaryPortSelected data)
        {
            // Cancelling before clearing stops the old port's callbacks from refilling Data once
            // it has been emptied.
            CancelQuery();
            Data.Clear();

            if (data.Port == null)
            {
                m_observedPort = null;
                // A null interval means that no refresh wait is ever scheduled.
                m_refreshInterval = null;
            }
            else
            {
                CancelQuery();
                m_observedPort = data.Port;
                m_refreshInterval = data.RefreshInterval;
                // While paused, the port is still recorded; setting IsPaused back to false starts
                // the query.
                if (!m_isPaused) StartQuery();
            }
            RaiseAllPropertiesChanged();
        }

        private void StartQuery()
        {
            if (m_currentQuery != null) return;

            var query = new Query();
            // IsIdle turns false before the request is sent; the continuation sets it back to true
            // when the request finishes.
            IsIdle = false;

            try
            {
                // Captured locally so that the continuation and the follow-up wait use the port
                // chosen at start, even if m_observedPort changes meanwhile.
                IPort port = m_observedPort;
                m_commandRunnerService.RunCommand(port.Device, m_getCommunicationDetailsCommandFactory.Create(port.Device, port))
                                      .ContinueWith(t =>
                                                    {
                                                        // A disposed query means a newer selection or a
                                                        // pause has taken over, so this result is discarded
                                                        // and IsIdle is left alone.
                                                        if (query.IsCancelled) return;
                                                        IsIdle = true;
                                                        // A failed request is logged and ends the polling
                                                        // loop.
                                                        if (t.IsFaulted || t.IsCanceled)
                                                        {
                                                            m_log.Error(@"Failed to execute GetCommunicationDetailsCommand", t.Exception);
                                                            return;
                                                        }
                                                        Data.Set(t.Result);
                                                        // The interval is read when the result arrives, not
                                                        // when the query started.
                                                        if (m_refreshInterval != null)
                                                            WaitAndRequestData(port, m_refreshInterval.Value, query);
                                                    }, query.CancellationTokenSource.Token,
                                                    TaskContinuationOptions.None,
                                                    m_uiThreadSynchronizer.UITaskScheduler);
                // Assigned only after ContinueWith succeeds; if RunCommand throws, the catch block
                // disposes the query and m_currentQuery stays null, so a later start is not
                // blocked.
                m_currentQuery = query;
            }
            catch (Exception ex)
            {
                m_log.Error(@"Failed to execute GetCommunicationDetailsCommand", ex);
                query.Dispose();
                IsIdle = true;
            }
        }

        private void WaitAndRequestData(IPort port, TimeSpan delay, Query query)
        {
            // Passing the query's token lets a Dispose end the delay early, and the same token
            // cancels the continuation too.
            Task.Delay(delay, query.CancellationTokenSource.Token).ContinueWith(t =>
                {
                    if (query.IsCancelled) return;
                    // A wait left over from a previous port does nothing once another port is
                    // observed.
                    if (port != m_observedPort) return;

                    // Disposes this same query so that StartQuery's guard passes. With a 5-second
                    // interval, the result arrives, 5 seconds pass, this query is disposed and a
                    // fresh one is sent.
                    CancelQuery();
                    StartQuery();
                },
                query.CancellationTokenSource.Token, TaskContinuationOptions.None,
                m_uiThreadSynchronizer.UITaskScheduler);
        }

        private void CancelQuery()
        {
            if (m_currentQuery != null)
            {
                m_currentQuery.Dispose();
                m_currentQuery = null;
            }
        }

        private TimeSpan? m_refreshInterval;
        private bool m_isPaused;

        public bool IsPaused
        {
            get { return m_isPaused; }
            set
            {
                if (m_isPaused == value) return;

                m_isPaused = value;
                RaisePropertyChanged(() => IsPaused);

                // Pausing drops any running request or pending wait; unpausing restarts polling
                // only when a port is selected.
                if (m_isPaused) CancelQuery();
                else
                {
                    if (m_observedPort != null) StartQuery();
                }
            }
        }
    }
}
