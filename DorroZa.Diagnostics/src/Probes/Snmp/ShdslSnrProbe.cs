/*
 * SNMP probe for the SHDSL signal-to-noise margin on one port, which also marks link state changes
 * between successive readings. It requests two OIDs built from the port's interface index, one for
 * each line side, and Measure reports the CO-side value, falling back to the CPE side. A value of
 * zero counts as link down, and the probe remembers the previous state so that only the first
 * reading and each transition get a "Link down" or "Link up" annotation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SnmpSharpNet;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Diagnostics.Probes.Snmp
{
    public class ShdslSnrProbe : ISnmpProbe
    {
        private readonly IMeasurementFactory m_measurementFactory;
        private readonly Oid m_currSnrMrgnOidForCpe;
        private readonly Oid m_currSnrMrgnOidForCo;
        /// <summary>
        /// Null until the first successful Measure, then whether the last reading was down; this
        /// makes annotations depend on the sequence of calls made on one instance.
        /// </summary>
        private bool? m_wasDownBefore;

        public ShdslSnrProbe(IPort port, IMeasurementFactory measurementFactory)
        {
            if (port == null)
            {
                throw new ArgumentNullException("port");
            }

            if (measurementFactory == null)
            {
                throw new ArgumentNullException("measurementFactory");
            }

            m_measurementFactory = measurementFactory;

            // Both OIDs carry the interface index and the index minus 4096, e.g. 4097 gives
            // ...1.2.4097.1.0.1 here and ...1.2.4097.1.1.1 for the CO side.
            m_currSnrMrgnOidForCpe = new Oid(
                string.Format(
                    "1.3.6.1.2.1.10.48.1.5.1.2.{0}.{1}.0.1",
                    port.InterfaceIndex,
                    port.InterfaceIndex - 4096));

            m_currSnrMrgnOidForCo = new Oid(
                string.Format(
                    "1.3.6.1.2.1.10.48.1.5.1.2.{0}.{1}.1.1",
                    port.InterfaceIndex,
                    port.InterfaceIndex - 4096));
        }

        public IEnumerable<Oid> RequiredOids
        {
            get
            {
                yield return m_currSnrMrgnOidForCpe;
                yield return m_currSnrMrgnOidForCo;
            }
        }

        public IMeasurement Measure(Vb[] collectedValues)
        {
            Vb coVb = collectedValues.SingleOrDefault(v => v.Oid == m_currSnrMrgnOidForCo);
            Vb cpeVb = collectedValues.SingleOrDefault(v => v.Oid == m_currSnrMrgnOidForCpe);

            // Both bindings must be present, even though only one value ends up being reported.
            if (coVb == null || cpeVb == null)
            {
                return m_measurementFactory.CreateWithError("SHDSL SNR is not supported by device.");
            }

            // If the CO value is not an Integer32, the CPE value is used instead; only when
            // neither is an integer is the data rejected.
            Integer32 coInteger = (coVb.Value as Integer32 ?? cpeVb.Value as Integer32);

            if (coInteger == null)
            {
                return m_measurementFactory.CreateWithError("Device returned invalid data.");
            }

            bool isDown = coInteger.Value == 0;

            string annotation = null;

            if (isDown)
            {
                // Annotates on the first reading or on an up-to-down change; repeated down
                // readings get no annotation.
                if (m_wasDownBefore == null || !m_wasDownBefore.Value)
                {
                    annotation = "Link down";
                }
            }
            else
            {
                // Likewise, the first reading or a down-to-up change is annotated, but repeated up
                // readings are not.
                if (m_wasDownBefore == null || m_wasDownBefore.Value)
                {
                    annotation = "Link up";
                }
            }

            // Updated only after the annotation is chosen, so the next call compares against this
            // reading; error returns above leave the state untouched.
            m_wasDownBefore = isDown;

            return m_measurementFactory.Create(coInteger.Value, annotation);
        }
    }
}
