/*
 * Declares a three-way temperature evaluation (High, Low, Normal) and a service that returns a
 * device's temperature threshold configuration.
 */
using DorroZa.Models;

namespace DorroZa.ApplicationServices.Alarms.Thresholds
{
    public enum TemperatureEvaluation
    {
        High,
        Low,
        Normal
    }

    public interface ITemperatureService
    {
        TemperatureThresholdConfiguration GetConfiguration(IDevice device);
    }
}
