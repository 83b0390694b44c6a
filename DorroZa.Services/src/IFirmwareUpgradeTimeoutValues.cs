/*
 * Declares the reboot wait and the delay between attempts after a firmware upgrade.
 */
using System;

namespace DorroZa.Services
{
    public interface IFirmwareUpgradeTimeoutValues
    {
        TimeSpan RebootTimeAfterUpgrade { get; }
        TimeSpan InterAttemptDelay { get; }
    }
}
