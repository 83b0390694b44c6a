/*
 * An immutable backup schedule: whether it is enabled, when it starts and how often it repeats.
 * Two schedules are equal when all three values match, and this holds against any
 * IAutomaticBackupSchedule implementation.
 */
using System;

namespace DorroZa.Common
{
    public class AutomaticBackupSchedule : IAutomaticBackupSchedule, IEquatable<IAutomaticBackupSchedule>
    {
        public AutomaticBackupSchedule(bool enabled, DateTime startTime, TimeSpan periodicity)
        {
            Enabled = enabled;
            // StartTime keeps the value returned by TrimSeconds rather than the raw argument, and
            // Equals and GetHashCode work on that stored value.
            StartTime = startTime.TrimSeconds();
            Periodicity = periodicity;
        }


        public DateTime StartTime { get; }

        public TimeSpan Periodicity { get; }

        public bool Enabled { get; }

        public bool Equals(IAutomaticBackupSchedule other)
        {
            if (other is null)
            {
                return false;
            }

            // DateTime equality compares ticks only and ignores Kind.
            return 
                StartTime == other.StartTime && 
                Periodicity == other.Periodicity && 
                Enabled == other.Enabled;
        }

        public override bool Equals(object obj)
        {
            if (obj is null)
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Accepts any IAutomaticBackupSchedule, not only this class.
            if (!(obj is IAutomaticBackupSchedule))
            {
                return false;
            }

            return Equals((IAutomaticBackupSchedule)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = StartTime.GetHashCode();
                hashCode = (hashCode * 397) ^ Periodicity.GetHashCode();
                hashCode = (hashCode * 397) ^ Enabled.GetHashCode();
                return hashCode;
            }
        }
    }
}
