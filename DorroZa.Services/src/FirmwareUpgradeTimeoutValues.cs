/*
 * Supplies fixed firmware-upgrade timing: a 30-second wait for the reboot and a 2-second delay
 * between attempts.
 */
using System;

namespace DorroZa.Services
{
    public class FirmwareUpgradeTimeoutValues : IFirmwareUpgradeTimeoutValues
    {
        public TimeSpan RebootTimeAfterUpgrade
        {
            get { return TimeSpan.FromSeconds(30D); }
        }

        public TimeSpan InterAttemptDelay
        {
            get { return TimeSpan.FromSeconds(2D); }
        }
    }
}
