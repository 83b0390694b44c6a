/*
 * Simulates a link between two devices going down or coming back up. It flips the connection's Up
 * flag and emits SNMP traps through the shared trap host as if each end device had sent them. Each
 * end gets a standard link trap carrying that port's operational status and interface index. An
 * end whose port is one of its device's Frnt ring ports (PortM or PortN) also gets a ring trap
 * naming both ring ports. Breaking and mending are mirror images that differ only in the status
 * value and the trap OIDs.
 */
using System;
using System.Linq;
using SnmpSharpNet;
using DorroZa.Common;
using DorroZa.Simulator.Models;
using DorroZa.Simulator.SimulatedServices;

namespace DorroZa.Simulator
{
    public class LinkBreakerOrchestrator : ILinkBreakerOrchestrator
    {
        /// <summary>
        /// The link up/down OIDs are the generic standard link traps. The ring up/down OIDs sit
        /// under the enterprise tree and are sent only for ring ports.
        /// </summary>
        private static readonly Oid s_linkUpTrapOid = new Oid("1.3.6.1.6.3.1.1.5.4");
        private static readonly Oid s_frntRingUpTrapOid = new Oid("1.3.6.1.4.1.16177.2.1.6.2.0.1");
        private static readonly Oid s_linkDownTrapOid = new Oid("1.3.6.1.6.3.1.1.5.3");
        private static readonly Oid s_frntRingDownTrapOid = new Oid("1.3.6.1.4.1.16177.2.1.6.2.0.2");

        /// <summary>
        /// Shared with any other component that sends traps. The constructor rejects null, so every
        /// later SendTrap call has a target.
        /// </summary>
        private readonly SimulatedSnmpTrapHost m_simulatedSnmpTrapHost;

        public LinkBreakerOrchestrator(SimulatedSnmpTrapHost simulatedSnmpTrapHost)
        {
            if (simulatedSnmpTrapHost == null)
            {
                throw new ArgumentNullException(nameof(simulatedSnmpTrapHost));
            }
            this.m_simulatedSnmpTrapHost = simulatedSnmpTrapHost;
        }

        public void BreakLink(Connection connection)
        {
            DoBreakLink(connection);
        }

        public void MendLink(Connection connection)
        {
            DoMendLink(connection);
        }

        /// <summary>
        /// Up is set before any trap is built, so the connection model already shows the new state
        /// when the traps go out.
        /// </summary>
        private void DoMendLink(Connection connection)
        {
            connection.Up = true;

            // The interface index is the port Id plus 4095, so Id 1 gives 4096 and Id 3 gives
            // 4098. The same number is used both as the OID suffix of the status column and as the
            // value of the index column, and status 1 means up.
            var varBindValues1 = new VbCollection
            {
                new Vb(new Oid(string.Format("1.3.6.1.2.1.2.2.1.8.{0}", connection.LeftPort.Id+4096-1)), new Integer32(1)),
                new Vb(new Oid(string.Format("1.3.6.1.2.1.2.2.1.1.{0}", connection.LeftPort.Id+4096-1)), new Integer32(connection.LeftPort.Id+4096-1))
            };

            var varBindValues2 = new VbCollection
            {
                new Vb(new Oid(string.Format("1.3.6.1.2.1.2.2.1.8.{0}", connection.RightPort.Id+4096-1)), new Integer32(1)),
                new Vb(new Oid(string.Format("1.3.6.1.2.1.2.2.1.1.{0}", connection.RightPort.Id+4096-1)), new Integer32(connection.RightPort.Id+4096-1))
            };

            // The left end is always reported before the right end. Each trap is sourced from the
            // first interface of its device, and First() throws InvalidOperationException if a
            // device has no interfaces.
            m_simulatedSnmpTrapHost.SendTrap(DateTime.UtcNow, connection.LeftDevice.Interfaces.First().Address.IpAddress, s_linkUpTrapOid, varBindValues1);
            m_simulatedSnmpTrapHost.SendTrap(DateTime.UtcNow, connection.RightDevice.Interfaces.First().Address.IpAddress, s_linkUpTrapOid, varBindValues2);

            // A device without Frnt skips the ring trap. A match on either PortM or PortN triggers
            // it, and the trap always lists both ring ports, not just the one that changed.
            if ((connection.LeftDevice.Frnt != null) && ((Equals(connection.LeftPort.PortName, connection.LeftDevice.Frnt.PortM.PortName)) || (Equals(connection.LeftPort.PortName, connection.LeftDevice.Frnt.PortN.PortName))))
            {
                var varBindValues = new VbCollection
                {
                    new Vb(new Oid("1.3.6.1.4.1.16177.2.1.3.3.1.1.1.3"), new OctetString(NameOf(connection.LeftDevice.Frnt.PortM.PortName))),
                    new Vb(new Oid("1.3.6.1.4.1.16177.2.1.3.3.1.1.1.4"), new OctetString(NameOf(connection.LeftDevice.Frnt.PortN.PortName)))
                };
                m_simulatedSnmpTrapHost.SendTrap(DateTime.UtcNow, connection.LeftDevice.Interfaces.First().Address.IpAddress, s_frntRingUpTrapOid, varBindValues);
            }

            // This is checked independently of the left end, so a connection joining ring ports on
            // both devices produces two ring traps, one from each device.
            if ((connection.RightDevice.Frnt != null) && ((Equals(connection.RightPort.PortName, connection.RightDevice.Frnt.PortM.PortName)) || (Equals(connection.RightPort.PortName, connection.RightDevice.Frnt.PortN.PortName))))
            {
                var varBindValues = new VbCollection
                {
                    new Vb(new Oid("1.3.6.1.4.1.16177.2.1.3.3.1.1.1.3"), new OctetString(NameOf(connection.RightDevice.Frnt.PortM.PortName))),
                    new Vb(new Oid("1.3.6.1.4.1.16177.2.1.3.3.1.1.1.4"), new OctetString(NameOf(connection.RightDevice.Frnt.PortN.PortName)))
                };
                m_simulatedSnmpTrapHost.SendTrap(DateTime.UtcNow, connection.RightDevice.Interfaces.First().Address.IpAddress, s_frntRingUpTrapOid, varBindValues);
            }
        }

        /// <summary>
        /// This mirrors DoMendLink step for step. Only the status value and the two trap OIDs
        /// differ, so changes to the payload layout need to be applied to both methods.
        /// </summary>
        private void DoBreakLink(Connection connection)
        {
            connection.Up = false;

            // Status 2 marks the port down. The index arithmetic is the same as when mending, so a
            // port's down and up traps refer to the same interface.
            var varBindValues1 = new VbCollection
            {
                new Vb(new Oid(string.Format("1.3.6.1.2.1.2.2.1.8.{0}", connection.LeftPort.Id+4096-1)), new Integer32(2)),
                new Vb(new Oid(string.Format("1.3.6.1.2.1.2.2.1.1.{0}", connection.LeftPort.Id+4096-1)), new Integer32(connection.LeftPort.Id+4096-1))
            };

            var varBindValues2 = new VbCollection
            {
                new Vb(new Oid(string.Format("1.3.6.1.2.1.2.2.1.8.{0}", connection.RightPort.Id+4096-1)), new Integer32(2)),
                new Vb(new Oid(string.Format("1.3.6.1.2.1.2.2.1.1.{0}", connection.RightPort.Id+4096-1)), new Integer32(connection.RightPort.Id+4096-1))
            };

            // Both link-down traps are sent before any ring-down trap, matching the order used
            // when mending.
            m_simulatedSnmpTrapHost.SendTrap(DateTime.UtcNow, connection.LeftDevice.Interfaces.First().Address.IpAddress, s_linkDownTrapOid, varBindValues1);
            m_simulatedSnmpTrapHost.SendTrap(DateTime.UtcNow, connection.RightDevice.Interfaces.First().Address.IpAddress, s_linkDownTrapOid, varBindValues2);

            if ((connection.LeftDevice.Frnt != null) && ((Equals(connection.LeftPort.PortName, connection.LeftDevice.Frnt.PortM.PortName)) || (Equals(connection.LeftPort.PortName, connection.LeftDevice.Frnt.PortN.PortName))))
            {
                var varBindValues = new VbCollection
                {
                    new Vb(new Oid("1.3.6.1.4.1.16177.2.1.3.3.1.1.1.3"), new OctetString(NameOf(connection.LeftDevice.Frnt.PortM.PortName))),
                    new Vb(new Oid("1.3.6.1.4.1.16177.2.1.3.3.1.1.1.4"), new OctetString(NameOf(connection.LeftDevice.Frnt.PortN.PortName)))
                };
                m_simulatedSnmpTrapHost.SendTrap(DateTime.UtcNow, connection.LeftDevice.Interfaces.First().Address.IpAddress, s_frntRingDownTrapOid, varBindValues);
            }

            if ((connection.RightDevice.Frnt != null) && ((Equals(connection.RightPort.PortName, connection.RightDevice.Frnt.PortM.PortName)) || (Equals(connection.RightPort.PortName, connection.RightDevice.Frnt.PortN.PortName))))
            {
                var varBindValues = new VbCollection
                {
                    new Vb(new Oid("1.3.6.1.4.1.16177.2.1.3.3.1.1.1.3"), new OctetString(NameOf(connection.RightDevice.Frnt.PortM.PortName))),
                    new Vb(new Oid("1.3.6.1.4.1.16177.2.1.3.3.1.1.1.4"), new OctetString(NameOf(connection.RightDevice.Frnt.PortN.PortName)))
                };
                m_simulatedSnmpTrapHost.SendTrap(DateTime.UtcNow, connection.RightDevice.Interfaces.First().Address.IpAddress, s_frntRingDownTrapOid, varBindValues);
            }
        }

        /// <summary>
        /// Single TaldeVik port names are reported by their unqualified name; any other port name falls
        /// back to its ToString form.
        /// </summary>
        private string NameOf(BasePortName portName)
        {
            // The as cast yields null for any other port-name type, which then takes the ToString
            // branch. A null portName reaches portName.ToString() and throws
            // NullReferenceException.
            var singleTaldeVikPortName = portName as SingleTaldeVikPortName;
            return singleTaldeVikPortName != null ? singleTaldeVikPortName.UnqualifiedName : portName.ToString();
        }
    }
}
