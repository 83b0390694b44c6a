/*
 * SNMP probe for the receive power of one SFP port, whose OID is a fixed table column with the
 * port's interface index appended. Measure finds that binding among the collected values, treats
 * its absence as a non-SFP port, and otherwise scales the integer down by 100.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SnmpSharpNet;

namespace DorroZa.Diagnostics.Probes.Snmp
{
    public class SfpPortRxPowerProbe : ISnmpProbe
    {
        private readonly IMeasurementFactory m_measurementFactory;
        private readonly Oid m_sfpDdmRxPowerOid;

        public SfpPortRxPowerProbe(uint ifIndex, IMeasurementFactory measurementFactory)
        {
            if (measurementFactory == null)
            {
                throw new ArgumentNullException("measurementFactory");
            }

            m_measurementFactory = measurementFactory;

            // For example, ifIndex 12 gives an OID ending in .1.1.7.12.
            m_sfpDdmRxPowerOid =
                new Oid(string.Format("1.3.6.1.4.1.16177.2.1.2.2.1.1.7.{0}", ifIndex)); // agSfpPsdObsParamsTable.7
        }

        public IEnumerable<Oid> RequiredOids
        {
            get { yield return m_sfpDdmRxPowerOid; }
        }

        public IMeasurement Measure(Vb[] collectedValues)
        {
            // Null when the binding is missing; a duplicated OID makes SingleOrDefault throw
            // instead.
            Vb rxVb = collectedValues.SingleOrDefault(v => v.Oid == m_sfpDdmRxPowerOid);

            if (rxVb == null)
            {
                return m_measurementFactory.CreateWithError("Port is not an SFP port.");
            }

            var rxInteger = rxVb.Value as Integer32;

            if (rxInteger == null)
            {
                return m_measurementFactory.CreateWithError("Device returned invalid data.");
            }

            // The raw value is divided by 100 without rounding, e.g. -512 becomes -5.12.
            return m_measurementFactory.Create(rxInteger.Value / 100d, null);
        }
    }
}
