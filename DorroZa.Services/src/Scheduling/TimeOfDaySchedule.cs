using System;

namespace DorroZa.Services.Scheduling
{
    /// <summary>
    /// Periodic schedule implementation, causing an action to run multiple times, as often as configured.
    /// </summary>
    public class TimeOfDaySchedule : ISchedule
    {
        /// <summary>
        /// Initialize a new instance of a time-of-day schedule.
        /// </summary>
        /// <param name="startTimeUtc">UTC timestamp when the first action should be ran.</param>
        /// <param name="periodicity">How often the scheduled operation should be performed.</param>
        public TimeOfDaySchedule(DateTime startTimeUtc, TimeSpan periodicity)
        {
            m_startTimeUtc = startTimeUtc;
            m_periodicity = periodicity;
        }

        /// <summary>
        /// Return the next time point when the scheduled operation should run.
        /// </summary>
        /// <param name="nowUtc">Current time.</param>
        /// <returns>Timestamp in UTC when the scheduled operation should be started.</returns>
        /// <remarks>When called repeatedly, this function will always return a new time, at predetermined intervals.</remarks>
        public DateTime? GetNextAllotedTimeUtc(DateTime nowUtc)
        {
            // Before the start time, the start itself is the first slot.
            if (m_startTimeUtc > nowUtc)
            {
                return m_startTimeUtc;
            }
            // Integer division counts the whole periods already passed, plus one, so the result is
            // always strictly after now; for example start 00:00, period 1h, now 02:30 gives 1 + 2
            // = 3, that is 03:00. A now exactly at 02:00 gives 03:00 too. A zero periodicity
            // throws DivideByZeroException.
            long nextInterval = 1L + ((nowUtc - m_startTimeUtc).Ticks/m_periodicity.Ticks);
            return m_startTimeUtc + new TimeSpan(nextInterval*m_periodicity.Ticks);
        }

        /// <summary>
        /// Set operation complete indicator.
        /// </summary>
        /// <remarks>Not used in time-of-day charts, which are "circular" in nature and never run out of "alloted time points".</remarks>
        public void Mark()
        {
            // not used in this schedule
        }

        private readonly DateTime m_startTimeUtc;
        private readonly TimeSpan m_periodicity;
    }
}
