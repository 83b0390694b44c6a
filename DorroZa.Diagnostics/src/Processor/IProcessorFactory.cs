/*
 * Creates a processor for a set of monitored devices, given the polling period.
 */
using System;
using System.Collections.Generic;

namespace DorroZa.Diagnostics.Processor
{
    public interface IProcessorFactory
    {
        IProcessor Create(
           TimeSpan pollPeriod,
           IEnumerable<IMonitoredDevice> monitoredDevices);
    }
}
