/*
 * SNMP probe for the transmit power of one SFP port, whose OID is a fixed table column with the
 * port's interface index appended. Measure finds that binding among the collected values, treats
 * its absence as a non-SFP port, and otherwise scales the integer down by 100.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SnmpSharpNet;

namespace DorroZa.Diagnostics.Probes.Snmp
{
    public class SfpPortTxPowerProbe : ISnmpProbe
    {
        private readonly IMeasurementFactory m_measurementFactory;
        private readonly Oid m_sfpDdmTxPowerOid;

        public SfpPortTxPowerProbe(uint ifIndex, IMeasurementFactory measurementFactory)
        {
            if (measurementFactory == null)
            {
                throw new ArgumentNullException("measurementFactory");
            }

            m_measurementFactory = measurementFactory;

            // For example, ifIndex 12 gives an OID ending in .1.1.6.12.
            m_sfpDdmTxPowerOid =
                new Oid(string.Format("1.3.6.1.4.1.16177.2.1.2.2.1.1.6.{0}", ifIndex)); // agSfpPsdObsParamsTable.6
        }

        public IEnumerable<Oid> RequiredOids
        {
            get { yield return m_sfpDdmTxPowerOid; }
        }

        public IMeasurement Measure(Vb[] collectedValues)
        {
            // Null when the binding is missing; a duplicated OID makes SingleOrDefault throw
            // instead.
            Vb txVb = collectedValues.SingleOrDefault(v => v.Oid == m_sfpDdmTxPowerOid);

            if (txVb == null)
            {
                return m_measurementFactory.CreateWithError("Port is not an SFP port.");
            }

            var txInteger = txVb.Value as Integer32;

            if (txInteger == null)
            {
                return m_measurementFactory.CreateWithError("Device returned invalid data.");
            }

            // The raw value is divided by 100 without rounding, e.g. -250 becomes -2.5.
            return m_measurementFactory.Create(txInteger.Value / 100d, null);
        }
    }
}
