/*
 * Plain data types that carry one IPsec tunnel's settings into the security status report. Each
 * Settings holds two CryptoSettings, one for IKE and one for ESP, and uses the report's shared
 * Certificate type for the local and remote certificates.
 */
using DorroZa.Common;

namespace DorroZa.Reports.Common.SecurityStatusReport.Dto.Vpn.IpSec
{
    /// <summary>
    /// Encryption, authentication and Diffie-Hellman group are kept as display text, in the same
    /// shape for the IKE and ESP entries.
    /// </summary>
    public class CryptoSettings
    {
        public string Encryption { get; set; }
        public string Authentication { get; set; }
        public string DiffieHellmanGroup { get; set; }
    }

    /// <summary>
    /// Report data for one IPsec tunnel instance.
    /// </summary>
    public class Settings
    {
        public int InstanceNumber { get; set; }
        public bool IsEnabled { get; set; }
        public bool IsInitiator { get; set; }
        public string OutboundInterface { get; set; }
        public string RemotePeerAddress { get; set; }
        public CidrAddress LocalSubnet { get; set; }
        public CidrAddress RemoteSubnet { get; set; }
        public string DeadPeerDetection { get; set; }
        public int DeadPeerDetectionDelay { get; set; }
        public int DeadPeerDetectionTimeout { get; set; }
        public bool AggressiveMode { get; set; }
        public CryptoSettings Ike { get; set; }
        public string LocalId { get; set; }
        public string PeerId { get; set; }
        public CryptoSettings Esp { get; set; }
        public bool PerfectForwardSecret { get; set; }
        /// <summary>
        /// These lifetimes, like the dead peer detection delay and timeout, are plain integers
        /// whose unit this type does not fix.
        /// </summary>
        public int IkeLifetime { get; set; }
        public int SecurityAssociationLifetime { get; set; }
        public bool IsPsk { get; set; }
        public Certificate LocalCertificate { get; set; }
        public Certificate RemoteCertificate { get; set; }
    }
}
