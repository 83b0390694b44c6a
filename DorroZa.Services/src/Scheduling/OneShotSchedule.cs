using System;

namespace DorroZa.Services.Scheduling
{
    /// <summary>
    /// One-shot schedule implementation, causing an action to run only once at the specified point in time.
    /// </summary>
    public class OneShotSchedule : ISchedule
    {
        /// <summary>
        /// Initialize a new instance of a one-shot schedule.
        /// </summary>
        /// <param name="pointInTime">Point in time when the schedule should run, as UTC timestamp</param>
        public OneShotSchedule(DateTime pointInTime)
        {
            m_pointInTime = pointInTime;
            m_executedOnce = false;
        }

        /// <summary>
        /// Return the next time point when the scheduled operation should run.
        /// </summary>
        /// <param name="nowUtc">Current time.</param>
        /// <returns>Timestamp in UTC when the scheduled operation should be started.</returns>
        /// <remarks>When called repeatedly, this function will always return <c>null</c> after the scheduled operation has been performed once.</remarks>
        public DateTime? GetNextAllotedTimeUtc(DateTime nowUtc)
        {
            if (m_executedOnce)
            {
                return null;
            }
            // A point already in the past is reported as due now instead of being skipped, so a
            // late one-shot still runs once.
            if (m_pointInTime > nowUtc)
            {
                return m_pointInTime;
            }
            return nowUtc;
        }

        /// <summary>
        /// Mark the one-time execution as completed, since we just ran the scheduled operation.
        /// </summary>
        public void Mark()
        {
            // After this, GetNextAllotedTimeUtc returns null and the engine drops the item at its
            // next pass.
            m_executedOnce = true;
        }

        private readonly DateTime m_pointInTime;
        private bool m_executedOnce;
    }
}
