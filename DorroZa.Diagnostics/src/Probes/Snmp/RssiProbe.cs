/*
 * Reads an RSSI value over SNMP from an OID that each instance builds from an index and a chain
 * number.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SnmpSharpNet;

namespace DorroZa.Diagnostics.Probes.Snmp
{
    public class RssiProbe : ISnmpProbe
    {
        private readonly IMeasurementFactory m_measurementFactory;
        private readonly Oid m_deviceRssiOid;

        public RssiProbe(uint index, int chain, IMeasurementFactory measurementFactory)
        {
            if (measurementFactory == null)
                throw new ArgumentNullException(nameof(measurementFactory));
            
            // The next-to-last arc is 14 plus chain and the last arc is the index; for example,
            // index 3 with chain 1 ends the OID in 8.1.15.3.
            m_deviceRssiOid = new Oid($"1.3.6.1.4.1.16177.1.400.1.6.5.8.1.{14 + chain}.{index}");
            m_measurementFactory = measurementFactory;
        }

        public IEnumerable<Oid> RequiredOids
        {
            get
            {
                yield return m_deviceRssiOid;
            }
        }

        public IMeasurement Measure(Vb[] collectedValues)
        {
            // Matching is on the per-instance OID, so several RssiProbe objects with different
            // index or chain values can share one device query.
            var value = collectedValues.SingleOrDefault(v => v.Oid == m_deviceRssiOid);
            if (value == null)
            {
                return m_measurementFactory.CreateWithError("RSSI is not supported by device.");
            }

            var mgmtCpuPercent = value.Value as Integer32;
            if (mgmtCpuPercent == null)
            {
                return m_measurementFactory.CreateWithError("Device returned invalid data.");
            }

            return m_measurementFactory.Create(mgmtCpuPercent.Value);
        }
    }
}
