/*
 * Reads the FRNT topology change count over SNMP from one fixed OID, as an Integer32.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SnmpSharpNet;

namespace DorroZa.Diagnostics.Probes.Snmp
{
    public class FrntTopologyChangeCountProbe : ISnmpProbe
    {
        private static readonly Oid s_topologyChangeCount = new Oid("1.3.6.1.4.1.16177.2.1.3.3.1.1.1.9.1");
        private readonly IMeasurementFactory m_measurementFactory;

        public FrntTopologyChangeCountProbe(IMeasurementFactory measurementFactory)
        {
            if (measurementFactory == null)
                throw new ArgumentNullException(nameof(measurementFactory));

            m_measurementFactory = measurementFactory;
        }

        public IEnumerable<Oid> RequiredOids
        {
            get
            {
                yield return s_topologyChangeCount;
            }
        }

        public IMeasurement Measure(Vb[] collectedValues)
        {
            // A missing binding is reported as FRNT being disabled, not as a failure, so the
            // device still yields an event, with a null value.
            var value = collectedValues.SingleOrDefault(v => v.Oid == s_topologyChangeCount);
            if (value == null)
            {
                return m_measurementFactory.CreateWithError("FRNT is not enabled.");
            }

            // Any type other than Integer32 counts as invalid data; the count is passed on as a
            // double.
            var gauge = value.Value as Integer32;
            if (gauge == null)
            {
                return m_measurementFactory.CreateWithError("Device returned invalid data.");
            }

            return m_measurementFactory.Create(gauge.Value);
        }
    }
}
