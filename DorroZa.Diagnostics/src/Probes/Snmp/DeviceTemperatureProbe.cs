/*
 * Reads device temperature over SNMP from one fixed OID. It returns an error measurement when the
 * value is absent or is not an Integer32.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SnmpSharpNet;

namespace DorroZa.Diagnostics.Probes.Snmp
{
    public class DeviceTemperatureProbe : ISnmpProbe
    {
        private static readonly Oid s_deviceTemperatureOid = new Oid("1.3.6.1.2.1.99.1.1.1.4.1000");
        private readonly IMeasurementFactory m_measurementFactory;

        public DeviceTemperatureProbe(IMeasurementFactory measurementFactory)
        {
            if (measurementFactory == null)
                throw new ArgumentNullException(nameof(measurementFactory));

            m_measurementFactory = measurementFactory;
        }

        public IEnumerable<Oid> RequiredOids
        {
            get
            {
                yield return s_deviceTemperatureOid;
            }
        }

        public IMeasurement Measure(Vb[] collectedValues)
        {
            // Looks up the binding by OID in the combined results of the device query;
            // SingleOrDefault throws on duplicate bindings, which the processor's catch turns into
            // error events.
            var value = collectedValues.SingleOrDefault(v => v.Oid == s_deviceTemperatureOid);
            if (value == null)
            {
                return m_measurementFactory.CreateWithError("Device temperature is not supported by device.");
            }

            var mgmtCpuPercent = value.Value as Integer32;
            if (mgmtCpuPercent == null)
            {
                return m_measurementFactory.CreateWithError("Device returned invalid data.");
            }

            // The integer is widened to double for the measurement value.
            return m_measurementFactory.Create(mgmtCpuPercent.Value);
        }
    }
}
