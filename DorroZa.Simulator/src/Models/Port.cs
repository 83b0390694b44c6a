/*
 * Models one device port: its identity, speed, limits, aggregation, SHDSL and RSTP settings, and
 * the connection it is cabled to. Equality is by value over Id, LldpPortId, PortName and Device,
 * so two Port objects with matching fields on the same device compare equal.
 */
using System;
using DorroZa.Common;

namespace DorroZa.Simulator.Models
{
    public class Port
    {
        public Port(int id, LldpPortId lldpPortId, BasePortName portName, PortType type)
        {
            if (lldpPortId == null)
                throw new ArgumentNullException(nameof(lldpPortId));
            if (portName == null)
                throw new ArgumentNullException(nameof(portName));

            Id = id;
            LldpPortId = lldpPortId;
            PortName = portName;
            // New ports start at speed "auto" with fresh SHDSL configuration and status;
            // EgressLimit, IngressLimit, Rstp, AggregatingPort, Connection and Device stay null
            // until set.
            Speed = "auto";
            Shdsl = new ShdslPortConfiguration();
            ShdslStatus = new ShdslPortStatus();
            Type = type;
        }

        public Device Device { get; set; }
        public int Id { get; }
        public LldpPortId LldpPortId { get; }
        public BasePortName PortName { get; }
        public PortType Type { get; }

        public string Speed { get; set; }

        public EgressLimit EgressLimit { get; set; }

        public IngressLimit IngressLimit { get; set; }

        public AggregatePort AggregatingPort { get; set; }

        public ShdslPortConfiguration Shdsl { get; set; }

        public ShdslPortStatus ShdslStatus { get; set; }

        public RstpPortConfiguration Rstp { get; set; }

        public Connection Connection { get; set; }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            if (obj.GetType() != GetType())
                return false;
            return Equals((Port) obj);
        }

        protected bool Equals(Port other)
        {
            return Id == other.Id && Equals(LldpPortId, other.LldpPortId) && Equals(PortName, other.PortName) && Equals(Device, other.Device);
        }

        /// <summary>
        /// Combines the four fields Equals compares, multiplying by 397 between steps and letting
        /// overflow wrap; because Device is settable and part of the hash, assign it before using a
        /// port as a dictionary key or set member.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                var hashCode = Id;
                hashCode = (hashCode * 397) ^ (LldpPortId?.GetHashCode() ?? 0);
                hashCode = (hashCode * 397) ^ (PortName?.GetHashCode() ?? 0);
                hashCode = (hashCode * 397) ^ (Device?.GetHashCode() ?? 0);
                return hashCode;
            }
        }
    }
}
