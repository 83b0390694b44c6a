/*
 * A probe that names the SNMP OIDs it needs and turns the collected variable bindings into one
 * measurement.
 */
using System.Collections.Generic;
using SnmpSharpNet;

namespace DorroZa.Diagnostics.Probes
{
    public interface ISnmpProbe : IProbe
    {

        IEnumerable<Oid> RequiredOids { get; }

        IMeasurement Measure(Vb[] collectedValues);

    }
}
