using System.Collections.Generic;
using System.Threading;

namespace DorroZa.Diagnostics.Processor
{
    public interface IProcessor
    {
        /// <summary>
        /// Processes at most one monitored device.
        /// </summary>
        /// <returns>The measurements which have been made. May be empty.</returns>
        IReadOnlyCollection<IMeasurementEvent> ProcessOne(CancellationToken cancellationToken);
    }
}
