/*
 * Exercises the scheduling engine with one-shot schedules. A due task must run exactly once under
 * either run option, and a task unscheduled before its due time must never run. Each test starts
 * the engine, schedules relative to the current UTC time and stops the engine before disposing it.
 */
using System;
using System.Threading;
using DorroZa.Common;
using DorroZa.Services.Scheduling;
using log4net;
using Xunit;

namespace DorroZa.Tests.Services
{
    public class SchedulingEngineTests
    {
        [Theory]
        [InlineData(RunOptions.Nothing)]
        [InlineData(RunOptions.RunOnUIThread)]
        public void Due_one_shot_task_runs_once(RunOptions runOptions)
        {
            // The counter is bumped with Interlocked because the action may run on the engine's
            // own thread.
            var runs = 0;
            using (var ran = new ManualResetEventSlim())
            using (var engine = new Engine(new TimeProvider(), new InlineUiThread(), LogManager.GetLogger(typeof(SchedulingEngineTests))))
            {
                engine.Start();
                engine.Schedule(new OneShotSchedule(DateTime.UtcNow.AddMilliseconds(100)), () => { Interlocked.Increment(ref runs); ran.Set(); }, runOptions);

                Assert.True(ran.Wait(TimeSpan.FromSeconds(10)));
                // The pause after the first run gives a second run time to appear before the count
                // is checked.
                Thread.Sleep(300);
                engine.Stop();
            }

            Assert.Equal(1, runs);
        }

        [Fact]
        public void Unscheduled_task_does_not_run()
        {
            var runs = 0;
            using (var engine = new Engine(new TimeProvider(), new InlineUiThread(), LogManager.GetLogger(typeof(SchedulingEngineTests))))
            {
                var schedule = new OneShotSchedule(DateTime.UtcNow.AddMilliseconds(300));
                engine.Start();
                engine.Schedule(schedule, () => Interlocked.Increment(ref runs), RunOptions.Nothing);
                engine.Unschedule(schedule);
                // Sleeping for twice the 300 ms lead lets the due time pass well before the engine
                // is stopped.
                Thread.Sleep(600);
                engine.Stop();
            }

            Assert.Equal(0, runs);
        }
    }
}
