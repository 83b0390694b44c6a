/*
 * Backup schedule as start time, repeat interval and enabled flag, comparable for equality.
 */
using System;

namespace DorroZa.Common
{
    public interface IAutomaticBackupSchedule : IEquatable<IAutomaticBackupSchedule>
    {
        DateTime StartTime { get; }
        TimeSpan Periodicity { get; }
        bool Enabled { get; }
    }
}
