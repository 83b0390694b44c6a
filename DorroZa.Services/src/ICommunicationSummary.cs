/*
 * Declares the per-port link summary: port identity, link state, speed, duplex, signal to noise
 * value and traffic counters.
 */
using DorroZa.Common;

namespace DorroZa.Services
{
    public interface ICommunicationSummary
    {
        BasePortName PortName { get; set; }

        PortType PortType { get; set; }

        LldpPortId PortId { get; set; }

        /// <summary>
        /// This member, and the others that have a getter only, cannot be set through this
        /// interface.
        /// </summary>
        string PortIdAsText { get; }

        string Link { get; set; }

        string State { get; set; }

        string PortDescription { get; }

        string StateReMapped { get; }

        ulong Speed { get; set; }

        string SpeedHumanReadable { get; }

        string Duplex { get; set; }

        int SNR { get; set; }

        SignalStrength SignalStrength { get; }

        bool IsSNRApplicable { get; }
        
        /// <summary>
        /// Nullable counters allow a port with no value for them.
        /// </summary>
        uint? FcsErrors { get; set; }

        long? TotalBytesIn { get; set; }

        long? TotalBytesOut { get; set; }
    }
}
