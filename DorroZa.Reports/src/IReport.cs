/*
 * Describes a report: its name, engine type, and experimental flag.
 */
using System;

namespace DorroZa.Reports
{
    public interface IReport
    {
        string Name { get; }
        Type ReportEngineClass { get; }
        bool Experimental { get; }
    }
}
