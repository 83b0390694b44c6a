using DorroZa.Common;

namespace DorroZa.Services
{
    /// <summary>
    /// Encapsulates all details that are available about a communication event.
    /// This can be a Lan, Wphy or Dsl object.
    /// </summary>
    public class CommunicationSummary : ICommunicationSummary
    {
        public BasePortName PortName { get; set; }
        public PortType PortType { get; set; }
        public LldpPortId PortId { get; set; }
        public string PortIdAsText
        {
            get { return PortId != null ? PortId.Value : ""; }
        }
        public string Link { get; set; }
        public string State { get; set; }
        public string PortDescription
        {
            // Throws a NullReferenceException if PortName is unset.
            get { return PortName.ToString(); }
        }

        // Used primarily by LanPort
        public string StateReMapped
        {
            get
            {
                // DSL ports are checked before the link/state checks, so they get an empty string
                // even when Link or State is null.
                if (PortType == PortType.Dsl)
                {
                    return string.Empty;
                }
                // A missing Link or State gives "Unknown" before any comparison runs. Link down
                // wins over State, so Link "down" with State "Operational" gives "Disabled".
                if (Link == null || State == null)
                {
                    return "Unknown";
                }
                // If link state down, override dropped state
                if ((Link != null) && (Link.Equals("Down", System.StringComparison.InvariantCultureIgnoreCase)))
                {
                    return "Disabled";
                }
                if ((State != null) && (State.Equals("Operational", System.StringComparison.InvariantCultureIgnoreCase)))
                {
                    return "Forwarding";
                }
                if ((State != null) && (State.Equals("Standby", System.StringComparison.InvariantCultureIgnoreCase)))
                {
                    return "Blocking";
                }
                // A known state other than Operational or Standby maps to an empty string, not to
                // "Unknown".
                return string.Empty;
            }
        }

        public ulong Speed { get; set; }
        public string SpeedHumanReadable
        {
            get
            {
                // Both a zero speed and a down link, compared without regard to case, show "n/a"
                // rather than a bitrate.
                if ((Speed == 0u) || ((Link != null) && (Link.Equals("down", System.StringComparison.InvariantCultureIgnoreCase))))
                {
                    return "n/a";
                }
                return DorroZa.Common.Formatting.BitrateToHumanReadableForm(Speed);
            }
        }
        public string Duplex { get; set; }

        // Wphy specifics
        public int SNR { get; set; }
        public SignalStrength SignalStrength
        {
            get
            {
                // The hardcoded constants in this method are related to available SNR margin on the slave caravanning radio interface.
                if (SNR < 3)
                {
                    return SignalStrength.Unstable;
                }
                if (SNR < 6)
                {
                    return SignalStrength.Marginal;
                }
                if (SNR < 10)
                {
                    return SignalStrength.Normal;
                }
                return SignalStrength.Strong;
            }
        }
        public bool IsSNRApplicable
        {
            // The value -999 marks SNR as not applicable. SignalStrength would report Unstable for
            // it, so callers should check this property first.
            get { return SNR != -999; }
        }

        // RMON stats
        public uint? FcsErrors { get; set; }
        public long? TotalBytesIn { get; set; }
        public long? TotalBytesOut { get; set; }
    }
}
