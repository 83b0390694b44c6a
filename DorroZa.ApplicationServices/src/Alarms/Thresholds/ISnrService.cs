/*
 * Declares a three-way SNR evaluation (High, Low, Normal) and a service that returns a device's
 * SNR threshold configuration.
 */
using DorroZa.Models;

namespace DorroZa.ApplicationServices.Alarms.Thresholds
{
    public enum SnrEvaluation
    {
        High,
        Low,
        Normal
    }

    public interface ISnrService
    {
        SnrThresholdConfiguration GetConfiguration(IDevice device);
    }
}
