/*
 * Declares a schedule that gives its next UTC time after a given time, or null, and can be marked.
 */
using System;

namespace DorroZa.Services.Scheduling
{
    public interface ISchedule
    {
        DateTime? GetNextAllotedTimeUtc(DateTime fromWhenUtc);
        void Mark();
    }
}
