using System;
using System.Collections.Generic;
using DorroZa.Diagnostics.Descriptors;

namespace DorroZa.Diagnostics
{
    /// <summary>
    /// Polls monitored devices on a fixed period and reports each result.
    /// </summary>
    public interface IEngine : IDisposable
    {
        /// <summary>
        /// This event is raised for each completed measurement
        /// </summary>
        event Action<IMeasurementEvent> MeasurementMade;

        /// <summary>
        /// Starts the engine
        /// </summary>
        void Start(TimeSpan pollPeriod);

        /// <summary>
        /// Stops the engine
        /// </summary>
        void Stop();

        /// <summary>
        /// Starts monitoring a device
        /// </summary>
        void Monitor(
          IDeviceDescriptor deviceDescriptor,
          IEnumerable<IConcreteMeasurementDescriptor> selectedMeasurements);

        /// <summary>
        /// Stops monitoring a device
        /// </summary>
        void Unmonitor(IDeviceDescriptor deviceDescriptor);
    }
}
