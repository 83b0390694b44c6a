/*
 * Sets the device clock to the injected provider's current time with a single date command, and
 * requires the root context both before and after.
 */
using System;
using DorroZa.Common;

namespace DorroZa.Cli.TaldeVik.Commands
{
    public class SetDeviceTimeToCurrentHostTime : Command
    {
        public SetDeviceTimeToCurrentHostTime(ITimeProvider timeProvider)
        {
            if (timeProvider == null)
            {
                throw new ArgumentNullException(nameof(timeProvider));
            }

            m_timeProvider = timeProvider;
        }

        public override void Execute()
        {
            ContextMustBe("/");
            // Invariant formatting keeps the digits and separators independent of the host
            // culture, giving year-month-day followed by 24-hour hour:minute:second.
            Exec(FormattableString.Invariant($"date {m_timeProvider.Now:yyyy-MM-dd HH:mm:ss}"));
            ContextMustBe("/");
        }

        private readonly ITimeProvider m_timeProvider;
    }
}
