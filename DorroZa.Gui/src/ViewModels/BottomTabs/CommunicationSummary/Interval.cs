/*
 * Pairs an optional refresh period with a label: null reads "Off", otherwise total seconds, so 5
 * seconds gives "5 s" and 1.5 seconds "1.5 s".
 */
using System;

namespace DorroZa.Gui.ViewModels.BottomTabs.CommunicationSummary
{
    public class Interval
    {
        public Interval(TimeSpan? seconds)
        {
            Seconds = seconds;
        }

        public TimeSpan? Seconds { get; }

        public string Description => Seconds == null ? "Off" : $"{Seconds.Value.TotalSeconds} s";
    }
}
