/*
 * Immutable value object holding a retry count and a network stabilization time, compared by
 * value: two instances are equal only when both fields match and both have exactly the same
 * runtime type. The static defaults (one retry, five minutes) are not applied by the constructor,
 * which stores whatever values it is given.
 */
using System;

namespace DorroZa.Common
{
    public class FirmwareUpgradeSettings
    {
        public FirmwareUpgradeSettings(int retryCount, TimeSpan networkStabilizationTime)
        {
            RetryCount = retryCount;
            NetworkStabilizationTime = networkStabilizationTime;
        }

        public int RetryCount { get; }
        public TimeSpan NetworkStabilizationTime { get; }

        public static int DefaultRetryCount => 1;

        public static TimeSpan DefaultNetworkStabilizationTime => TimeSpan.FromMinutes(5);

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

            if (obj.GetType() != this.GetType())
            {
                return false;
            }

            return Equals((FirmwareUpgradeSettings) obj);
        }

        protected bool Equals(FirmwareUpgradeSettings other)
        {
            return RetryCount == other.RetryCount && NetworkStabilizationTime.Equals(other.NetworkStabilizationTime);
        }

        public override int GetHashCode()
        {
            // Multiplying by 397 before the XOR mixes both fields, and unchecked lets large retry
            // counts wrap instead of throwing.
            unchecked
            {
                return (RetryCount * 397) ^ NetworkStabilizationTime.GetHashCode();
            }
        }
    }
}
