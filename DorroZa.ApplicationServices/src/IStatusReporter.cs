/*
 * Declares reporting a StatusProgressEvent and a ProgressEvent event that carries such values.
 */
using System;

namespace DorroZa.ApplicationServices
{
    public interface IStatusReporter
    {
        void ReportProgress(StatusProgressEvent statusProgressEvent);
        event Action<StatusProgressEvent> ProgressEvent;
    }
}
