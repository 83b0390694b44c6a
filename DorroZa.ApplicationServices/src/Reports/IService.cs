/*
 * Declares a report registry: reports are registered and listed, and a chosen report runs
 * asynchronously with a text callback and cancellation.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using DorroZa.Reports;

namespace DorroZa.ApplicationServices.Reports
{
    public interface IService
    {
        void RegisterReport(IReport report);
        IEnumerable<IReport> AvailableReports { get; }
        Task<IReportResult> Run(IReport report, Action<string> callback, CancellationToken cancellationToken);
    }
}
