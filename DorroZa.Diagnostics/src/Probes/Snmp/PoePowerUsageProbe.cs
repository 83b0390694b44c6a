/*
 * Reads PoE power consumption over SNMP from one fixed OID. It expects a Gauge32 rather than an
 * Integer32.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SnmpSharpNet;

namespace DorroZa.Diagnostics.Probes.Snmp
{
    public class PoePowerUsageProbe : ISnmpProbe
    {
        private static readonly Oid s_pethMainPseConsumptionPowerOid = new Oid("1.3.6.1.2.1.105.1.3.1.1.4.1");
        private readonly IMeasurementFactory m_measurementFactory;

        public PoePowerUsageProbe(IMeasurementFactory measurementFactory)
        {
            if (measurementFactory == null)
                throw new ArgumentNullException(nameof(measurementFactory));

            m_measurementFactory = measurementFactory;
        }

        public IEnumerable<Oid> RequiredOids
        {
            get
            {
                yield return s_pethMainPseConsumptionPowerOid;
            }
        }

        public IMeasurement Measure(Vb[] collectedValues)
        {
            // Picks this probe's binding out of the array holding results for every probe on the
            // device; a missing binding becomes an error saying PoE is not enabled or supported.
            var value = collectedValues.SingleOrDefault(v => v.Oid == s_pethMainPseConsumptionPowerOid);
            if (value == null)
            {
                return m_measurementFactory.CreateWithError("PoE is not enabled/supported.");
            }

            // An Integer32 or any other type is rejected as invalid data; the unsigned gauge value
            // converts to double without loss.
            var gauge = value.Value as Gauge32;
            if (gauge == null)
            {
                return m_measurementFactory.CreateWithError("Device returned invalid data.");
            }

            return m_measurementFactory.Create(gauge.Value);
        }
    }
}
