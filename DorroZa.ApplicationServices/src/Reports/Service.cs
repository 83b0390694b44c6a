/*
 * Keeps the registered reports and registers each report's engine type in the Autofac container,
 * so that Run can resolve an engine and execute it on a thread-pool task. A report has to go
 * through RegisterReport before it is passed to Run, or the container cannot resolve its engine.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Autofac;
using DorroZa.Reports;

namespace DorroZa.ApplicationServices.Reports
{
    public class Service : IService
    {
        private readonly IContainer m_container;
        private readonly List<IReport> m_availableReports = new List<IReport>();
        public Service(IContainer container)
        {
            if(container == null)
                throw new ArgumentNullException(nameof(container));
            m_container = container;
        }

        public void RegisterReport(IReport report)
        {
            if(report == null)
                throw new ArgumentNullException(nameof(report));

            m_availableReports.Add(report);
            var build = new ContainerBuilder();
            // The engine is registered as its own concrete type, which is the type that Run later
            // asks the container for.
            build.RegisterType(report.ReportEngineClass).As(report.ReportEngineClass);
            build.Update(m_container);
        }

        public IEnumerable<IReport> AvailableReports => m_availableReports;
        public Task<IReportResult> Run(IReport report, Action<string> callback, CancellationToken cancellationToken = new CancellationToken())
        {
            if(report == null)
                throw new ArgumentNullException(nameof(report));
            if(callback == null)
                throw new ArgumentNullException(nameof(callback));
            var reportEngine = (IReportEngine)m_container.Resolve(report.ReportEngineClass);
            // The token goes both to the engine and to Task.Run, so a token cancelled before the
            // task starts cancels it without calling Execute.
            return Task<IReportResult>.Run(() => reportEngine.Execute(callback, cancellationToken), cancellationToken);
        }
    }
}
