/*
 * Declares a scheduler that runs an action for each schedule, by default on the UI thread; it has
 * start and stop and supports unscheduling.
 */
using System;

namespace DorroZa.Services.Scheduling
{
    public interface IEngine : IDisposable
    {
        void Start();
        void Schedule(ISchedule schedule, Action action, RunOptions runOptions = RunOptions.RunOnUIThread);
        void Unschedule(ISchedule schedule);
        void Stop();
    }
}
