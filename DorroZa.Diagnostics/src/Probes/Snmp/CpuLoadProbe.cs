/*
 * SNMP probe reporting a device's CPU load from one fixed OID. RequiredOids tells the caller which
 * value to fetch, and Measure later picks that value out of the collected bindings and turns it
 * into a measurement or an error measurement.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SnmpSharpNet;

namespace DorroZa.Diagnostics.Probes.Snmp
{
    public class CpuLoadProbe : ISnmpProbe
    {
        private readonly IMeasurementFactory m_measurementFactory;

        public CpuLoadProbe(IMeasurementFactory measurementFactory)
        {
            if (measurementFactory == null)
            {
                throw new ArgumentNullException("measurementFactory");
            }

            m_measurementFactory = measurementFactory;
        }

        public IEnumerable<Oid> RequiredOids
        {
            get { yield return s_cpuLoadOid; }
        }

        public IMeasurement Measure(Vb[] collectedValues)
        {
            // SingleOrDefault returns null when the OID is absent but throws if the same OID
            // appears more than once.
            Vb cpuVb = collectedValues.SingleOrDefault(v => v.Oid == s_cpuLoadOid);

            if (cpuVb == null)
            {
                return m_measurementFactory.CreateWithError("CPU load is not supported by device.");
            }

            var cpuInteger = cpuVb.Value as Integer32;

            if (cpuInteger == null)
            {
                return m_measurementFactory.CreateWithError("Device returned invalid data.");
            }

            // The raw integer is divided by 100 and rounded to two decimals, e.g. 4237 becomes
            // 42.37.
            return m_measurementFactory.Create(Math.Round(cpuInteger.Value / 100d, 2), null);
        }

        private static readonly Oid s_cpuLoadOid = new Oid("1.3.6.1.4.1.16177.2.1.5.3.2.1.0");
    }
}
