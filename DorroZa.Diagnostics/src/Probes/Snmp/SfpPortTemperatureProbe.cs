/*
 * SNMP probe for the temperature of one SFP port, reading a fixed table column with the port's
 * interface index appended. Measure finds that binding among the collected values, treats its
 * absence as a non-SFP port, rejects non-integer data, and otherwise reports the integer
 * unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SnmpSharpNet;

namespace DorroZa.Diagnostics.Probes.Snmp
{
    public class SfpPortTemperatureProbe : ISnmpProbe
    {
        private readonly IMeasurementFactory m_measurementFactory;
        private readonly Oid m_sfpDdmTempOid;

        public SfpPortTemperatureProbe(uint ifIndex, IMeasurementFactory measurementFactory)
        {
            if (measurementFactory == null)
            {
                throw new ArgumentNullException("measurementFactory");
            }

            m_measurementFactory = measurementFactory;

            // For example, ifIndex 12 gives an OID ending in .1.1.4.12.
            m_sfpDdmTempOid =
                new Oid(string.Format("1.3.6.1.4.1.16177.2.1.2.2.1.1.4.{0}", ifIndex)); // agSfpPsdObsParamsTable.4
        }

        public IEnumerable<Oid> RequiredOids
        {
            get { yield return m_sfpDdmTempOid; }
        }

        public IMeasurement Measure(Vb[] collectedValues)
        {
            // Null when the binding is missing; a duplicated OID makes SingleOrDefault throw
            // instead.
            Vb tempVb = collectedValues.SingleOrDefault(v => v.Oid == m_sfpDdmTempOid);

            if (tempVb == null)
            {
                return m_measurementFactory.CreateWithError("Port is not an SFP port.");
            }

            var tempInteger = tempVb.Value as Integer32;

            if (tempInteger == null)
            {
                return m_measurementFactory.CreateWithError("Device returned invalid data.");
            }

            // Passed through without scaling, unlike the power probes, which divide by 100.
            return m_measurementFactory.Create(tempInteger.Value, null);
        }
    }
}
