/*
 * Alarm for a device whose configuration differs from its baseline, with a fixed description. The
 * parameterless constructor lets the XML loader create it before it reads its own fields. Each
 * deactivation override records a reason that tells an automatic clear apart from an operator's
 * deactivation.
 */
using System;
using System.Net;

namespace DorroZa.ApplicationServices.Alarms
{
    public class ConfigurationBaselineDifferenceAlarm : Alarm
    {
        public ConfigurationBaselineDifferenceAlarm(DateTime timestampUtc, IPAddress deviceAddress, string hostname, string location)
            : base(
                timestampUtc,
                deviceAddress,
                hostname,
                location,
                "Configuration baseline difference detected")
        {
        }

        public ConfigurationBaselineDifferenceAlarm()
        {
        }

        public override void Deactivate(DateTime timeUtc)
        {
            Deactivate(timeUtc, "No configuration baseline difference (had difference)");
        }

        public override void ManuallyDeactivate(DateTime timeUtc)
        {
            Deactivate(timeUtc, "No configuration baseline difference (was deactivated by operator)");
        }
    }
}
