/*
 * Finds each type in this assembly that implements IReport, creates one instance of it through its
 * parameterless constructor, and registers it with the given service.
 */
namespace DorroZa.Reports.Common
{
    using System;
    using System.Linq;
    using DorroZa.ApplicationServices.Reports;
    using DorroZa.Reports;

    public static class Registry
    {
        public static void RegisterReports(IService service)
        {
            // The query is lazy; instances are created as the loop walks it.
            var reports = from type in typeof(Registry).Assembly.GetTypes() 
                          where type.GetInterfaces().Any(i => i == typeof(IReport)) 
                          select (IReport)Activator.CreateInstance(type);

            foreach (var report in reports)
            {
                service.RegisterReport(report);
            }
        }
    }
}
