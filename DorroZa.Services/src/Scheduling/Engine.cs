using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using DorroZa.Common;

using log4net;

namespace DorroZa.Services.Scheduling
{
    /// <summary>
    /// Default scheduler engine implementation.
    /// </summary>
    public class Engine : IEngine
    {
        /// <summary>
        /// Initialize a new instance of a scheduler engine.
        /// </summary>
        /// <param name="timeProvider">Source of time information.</param>
        /// <param name="uiThreadSynchronizer">UI thread synchronizer, used to invoke callbacks on the UI main thread.</param>
        /// <param name="log">GUI logger listener for diagnostic and any output events.</param>
        public Engine(ITimeProvider timeProvider, IUIThreadSynchronizer uiThreadSynchronizer, ILog log)
        {
            if (timeProvider == null)
            {
                throw new ArgumentNullException("timeProvider");
            }
            if (uiThreadSynchronizer == null)
            {
                throw new ArgumentNullException("uiThreadSynchronizer");
            }
            if (log == null)
            {
                throw new ArgumentNullException("log");
            }
            m_timeProvider = timeProvider;
            m_uiThreadSynchronizer = uiThreadSynchronizer;
            m_log = log;
        }

        /// <summary>
        /// Start the scheduler engine.
        /// </summary>
        /// <remarks>If the scheduler is already running, this operation is ignored.</remarks>
        public void Start()
        {
            if (m_thread != null)
            {
                return;
            }
            // Both events are reset so a shutdown or schedule signal left from a previous run
            // doesn't stop or wake the new thread.
            m_shutdownEvent.Reset();
            m_scheduleEvent.Reset();
            Thread thread = new Thread(ScheduleThreadEntryPoint);
            thread.Start();
            m_thread = thread;
        }

        /// <summary>
        /// Schedule a new event for execution.
        /// </summary>
        /// <param name="schedule">Schedule for the specified action.</param>
        /// <param name="action">Action to be performed according to the specified schedule.</param>
        /// <param name="runOptions">Options describing where the code should be ran.</param>
        /// <remarks>If the scheduler is not running yet, the action will be queued to be run after the engine is started.</remarks>
        public void Schedule(ISchedule schedule, Action action, RunOptions runOptions = RunOptions.RunOnUIThread)
        {
            lock (m_scheduleLock)
            {
                // Adding under the lock and then setting the auto-reset event interrupts any wait,
                // so the thread re-sorts and may pick a new earlier item.
                m_scheduledItems.Add(new Item { Schedule = schedule, Action = action, RunOptions = runOptions });
                m_scheduleEvent.Set();
            }
        }

        /// <summary>
        /// Unschedule the specified event, if it exists.
        /// </summary>
        /// <param name="schedule">Schedule of the action to be removed.</param>
        /// <remarks>
        /// If the schedule doesn't exist, this operation has no effect.
        /// If the scheduler is not running, the action will be unscheduled right after the engine is started.
        /// </remarks>
        public void Unschedule(ISchedule schedule)
        {
            lock (m_scheduleLock)
            {
                // Builds a new list instead of removing in place, and matches schedules by
                // reference; every item with that schedule is dropped.
                m_scheduledItems = m_scheduledItems.Where(s => s.Schedule != schedule).ToList();
                m_scheduleEvent.Set();
            }
        }

        /// <summary>
        /// Stop the scheduler engine and remove all schedules.
        /// </summary>
        public void Stop()
        {
            if (m_thread != null)
            {
                m_shutdownEvent.Set();
                m_thread.Join();
                m_thread = null;
                // Cleared after the join, so the thread can no longer be reading the list.
                m_scheduledItems.Clear();
            }
        }

        /// <summary>
        /// Dispose the scheduler.
        /// </summary>
        public void Dispose()
        {
            Stop();
            m_shutdownEvent.Dispose();
            m_scheduleEvent.Dispose();
        }

        private readonly ITimeProvider m_timeProvider;
        private readonly IUIThreadSynchronizer m_uiThreadSynchronizer;
        private readonly ILog m_log;
        private Thread m_thread;
        private IList<Item> m_scheduledItems = new List<Item>();

        private readonly Object m_scheduleLock = new Object();
        private readonly EventWaitHandle m_shutdownEvent = new ManualResetEvent(false);
        private readonly EventWaitHandle m_scheduleEvent = new AutoResetEvent(false);

        private void ScheduleThreadEntryPoint()
        {
            bool shutdownRequested = false;
            while (!shutdownRequested)
            {
                try
                {
                    Item nextScheduleItem = null;
                    // Taken once and used for sorting, for the next due time and for the wait
                    // length, so all three agree.
                    DateTime scheduleProcessingStart = m_timeProvider.UtcNow;
                    lock (m_scheduleLock)
                    {
                        // Drops schedules that return null (for example a finished one-shot) and
                        // orders the rest by due time, so index 0 is the earliest.
                        m_scheduledItems = ProcessSchedules(scheduleProcessingStart, m_scheduledItems);
                        if (m_scheduledItems.Count > 0)
                        {
                            nextScheduleItem = m_scheduledItems[0];
                        }
                    }

                    if (nextScheduleItem == null)
                    {
                        // There are no other schedules, so just wait until we're awoken
                        m_log.Debug("No items scheduled. Waiting for new items, or termination.");
                        // After a wake the outer loop runs again and re-reads the list; a shutdown
                        // arrives here as ShutdownRequestedException.
                        WaitFor(m_scheduleEvent);
                    }

                    if (nextScheduleItem != null)
                    {
                        // Asked again outside the lock; ProcessSchedules already filtered out null
                        // results, so Value here assumes the schedule still gives a time for the
                        // same now.
                        DateTime? nextScheduledTimeUtc = nextScheduleItem.Schedule.GetNextAllotedTimeUtc(scheduleProcessingStart);
                        m_log.DebugFormat("Item scheduled to run at {0} (UTC).", nextScheduledTimeUtc.Value);
                        TimeSpan nextScheduledTimeInterval = nextScheduledTimeUtc.Value - scheduleProcessingStart;

                        // Workaround for Int32 limitation which is required for .WaitOne or .WaitAny:
                        // Break up intervals that are longer than 2147483646 ms (max int32 - 1)
                        bool itemScheduleCanceled = false;
                        // WaitAny rejects timeouts above Int32.MaxValue milliseconds, so long
                        // intervals are waited in chunks; for example 30 days (2,592,000,000 ms)
                        // is one chunk of 2,147,483,646 ms and a remaining 444,516,354 ms.
                        while (nextScheduledTimeInterval.TotalMilliseconds >= Int32.MaxValue - 1)
                        {
                            // A schedule signal during any chunk starts the whole computation
                            // again from a fresh time.
                            if (WaitFor(m_scheduleEvent, TimeSpan.FromMilliseconds(Int32.MaxValue - 1)))
                            {
                                itemScheduleCanceled = true;
                                break;
                            }
                            nextScheduledTimeInterval -= TimeSpan.FromMilliseconds(Int32.MaxValue - 1);
                        }
                        if (itemScheduleCanceled)
                        {
                            // Another schedule added with higher priority. Bail out and re-evaluate the current time interval.
                            continue;
                        }

                        // Now perform the final wait interval for the schedule in the queue.
                        if (WaitFor(m_scheduleEvent, nextScheduledTimeInterval))
                        {
                            // Another schedule added with higher priority. Bail out and re-evaluate the current time interval.
                            continue;
                        }

                        // Reached only when the full wait timed out with no schedule change, so
                        // the item is due.
                        DispatchScheduledAction(nextScheduleItem);
                    }
                }
                catch (ShutdownRequestedException)
                {
                    shutdownRequested = true;
                    m_log.Debug("Scheduler engine requested to shutdown.");
                }
            }
        }

        private class ShutdownRequestedException : Exception
        {
        }

        private void WaitFor(WaitHandle waitHandle)
        {
            // Note: Returns the index of the signaled wait handle, or WaitHandle.WaitTimeout (0x00000102L) if times out
            if (WaitHandle.WaitAny(new[] { m_shutdownEvent, waitHandle }) == 0)
            {
                throw new ShutdownRequestedException();
            }
        }

        private bool WaitFor(WaitHandle waitHandle, TimeSpan waitTime)
        {
            // Note: Returns the index of the signaled wait handle, or WaitHandle.WaitTimeout (0x00000102L) if times out
            int result = WaitHandle.WaitAny(new[] { m_shutdownEvent, waitHandle }, waitTime);
            if (result == 0)
            {
                throw new ShutdownRequestedException();
            }
            // True means the schedule event fired; false means the full time passed.
            return result != (int)WaitHandle.WaitTimeout;
        }

        private void DispatchScheduledAction(Item item)
        {
            Action wrappedAction = () =>
            {
                try
                {
                    item.Action();
                }
                catch (Exception e)
                {
                    m_log.ErrorFormat("Scheduled action failed with an exception: {0}", e);
                }
            };
            // Marked before the action is queued, so a one-shot isn't dispatched twice while its
            // action is still pending on another thread.
            item.Schedule.Mark();
            if (item.RunOptions.HasFlag(RunOptions.RunOnUIThread))
            {
                // Queued without waiting, so a long UI action doesn't hold up the scheduler loop;
                // exceptions are logged by wrappedAction.
                m_uiThreadSynchronizer.CallAsync(wrappedAction, false);
            }
            else
            {
                ThreadPool.QueueUserWorkItem(o => wrappedAction());
            }
        }

        private IList<Item> ProcessSchedules(DateTime now, IEnumerable<Item> scheduledItems)
        {
            // Calls GetNextAllotedTimeUtc twice per item with the same now.
            return scheduledItems.
                Where(si => si.Schedule.GetNextAllotedTimeUtc(now) != null).
                OrderBy(si => si.Schedule.GetNextAllotedTimeUtc(now)).
                ToList();

        }
    }
}
