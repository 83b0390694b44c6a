
/*
 * Models SHDSL settings and status. The CO configuration's link rate is one of three subtypes:
 * auto (the default), turbo auto, or manual with an explicit kilobit rate. There are also per-port
 * and per-device settings, and a port SNR that starts at 15.
 */
namespace DorroZa.Simulator.Models
{
    public class ShdslCoConfiguration
    {
        public ShdslLinkRate LinkRate { get; set; } = new ShdslAutoLinkRate();
        public ShdslNoiseMargin NoiseMargin { get; set; } = ShdslNoiseMargin.Normal;
    }

    public abstract class ShdslLinkRate { }

    public class ShdslAutoLinkRate : ShdslLinkRate { }

    public class ShdslTurboAutoLinkRate : ShdslLinkRate { }

    public class ShdslManualLinkRate : ShdslLinkRate
    {
        public int KiloBitsPerSecond { get; set; }
    }

    public class ShdslPortConfiguration
    {
        public ShdslGhsThreshold GhsThreshold { get; set; }
        public bool Emf { get; set; }
        public bool LowJitter { get; set; }
        public ShdslCoConfiguration CoConfiguration { get; set; }
    }

    public class ShdslPortStatus
    {
        public sbyte Snr { get; set; } = 15;
    }

    public class ShdslDeviceConfiguration
    {
        public bool IsTurboCapable { get; set; }
        /// <summary>
        /// Being nullable, Paf can stay unset, which is distinct from both true and false.
        /// </summary>
        public bool? Paf { get; set; }
    }
}
