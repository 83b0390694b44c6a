/*
 * Reads available memory over SNMP from one fixed OID. The processor merges the RequiredOids of
 * every probe on a device into a single query, then hands Measure the full result array to pick
 * its own binding from.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SnmpSharpNet;

namespace DorroZa.Diagnostics.Probes.Snmp
{
    public class AvailableMemoryProbe : ISnmpProbe
    {
        private static readonly Oid s_availMemory = new Oid("1.3.6.1.4.1.16177.2.1.5.3.1.0");
        private readonly IMeasurementFactory m_measurementFactory;

        public AvailableMemoryProbe(IMeasurementFactory measurementFactory)
        {
            if (measurementFactory == null)
                throw new ArgumentNullException(nameof(measurementFactory));

            m_measurementFactory = measurementFactory;
        }

        public IEnumerable<Oid> RequiredOids
        {
            get
            {
                yield return s_availMemory;
            }
        }

        public IMeasurement Measure(Vb[] collectedValues)
        {
            // No binding for the OID means the device lacks the value. More than one makes
            // SingleOrDefault throw, and the processor reports that as an error for every
            // measurement of the device.
            var value = collectedValues.SingleOrDefault(v => v.Oid == s_availMemory);
            if (value == null)
            {
                return m_measurementFactory.CreateWithError("Available memory is not supported by device.");
            }

            var gauge = value.Value as Integer32;
            if (gauge == null)
            {
                return m_measurementFactory.CreateWithError("Device returned invalid data.");
            }

            return m_measurementFactory.Create(gauge.Value);
        }
    }
}
