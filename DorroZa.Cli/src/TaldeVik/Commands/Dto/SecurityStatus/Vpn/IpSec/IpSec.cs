/*
 * IPsec VPN instance settings: endpoints and subnets, dead peer detection, PSK or certificate
 * identity, and separate IKE and ESP crypto choices with their lifetimes.
 */
using System;
using DorroZa.Common;

namespace DorroZa.Cli.TaldeVik.Commands.Dto.SecurityStatus.Vpn.IpSec
{
    public class CryptoSettings
    {
        public string Encryption { get; set; }
        public string Authentication { get; set; }
        public string DiffieHellmanGroup { get; set; }
    }

    public class Settings
    {
        public Int32 InstanceNumber { get; set; }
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
        public bool IsPsk { get; set; }
        /// <summary>
        /// Certificate resolves to SecurityStatus.Certificate through the enclosing namespaces.
        /// </summary>
        public Certificate LocalCertificate { get; set; }
        public Certificate RemoteCertificate { get; set; }
        /// <summary>
        /// CryptoSettings is used for both phases, Ike here and Esp below, and keeps algorithm
        /// names as strings.
        /// </summary>
        public CryptoSettings Ike { get; set; }
        public string LocalId { get; set; }
        public string PeerId { get; set; }
        public CryptoSettings Esp { get; set; }
        public bool PerfectForwardSecret { get; set; }
        public Int32 IkeLifetime { get; set; }
        public Int32 SecurityAssocationLifetime { get; set; }
    }
}
