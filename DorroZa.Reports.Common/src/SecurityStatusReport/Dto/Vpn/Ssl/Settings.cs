/*
 * Describes one SSL VPN instance, client or server, for the security status report: transport,
 * keep-alive and renegotiation values, per-side network and security settings, crypto choices and
 * the certificates in use. The AsString properties turn booleans into Yes or No and a null
 * outbound interface into "<default gateway>". Missing certificates or a missing TLS auth key
 * become "<not set>", and a set one is shown by its Label.
 */
using System;

namespace DorroZa.Reports.Common.SecurityStatusReport.Dto.Vpn.Ssl
{
    public class Settings
    {
        public int Id { get; set; }
        public bool IsEnabled { get; set; }
        public string IsEnabledAsString
        {
            get { return IsEnabled ? "Yes" : "No"; }
        }

        public string Description { get; set; }

        public bool IsClient { get; set; }
        public string IsClientAsString
        {
            get { return IsClient ? "Yes" : "No"; }
        }

        public string Type { get; set; }
        public string Protocol { get; set; }
        public int Port { get; set; }
        public string OutboundInterface { get; set; }
        public string OutboundInterfaceAsString
        {
            get { return OutboundInterface ?? "<default gateway>"; }
        }

        public int KeepAliveInterval { get; set; }
        public int KeepAliveRestart { get; set; }
        public string Compression { get; set; }
        public int RenegotiationTime { get; set; }

        public ServerNetworkSettings[] ServerNetworkSettings { get; set; }
        public ClientNetworkSettings[] ClientNetworkSettings { get; set; }

        public ClientSecuritySettings[] ClientSecuritySettings { get; set; }
        public ServerSecuritySettings[] ServerSecuritySettings { get; set; }

        public bool DuplicateCommonName { get; set; }
        public string DuplicateCommonNameAsString
        {
            get { return DuplicateCommonName ? "Yes" : "No"; }
        }

        public string Crypto { get; set; }
        public string HashMethod { get; set; }

        public Certificate LocalCertificate { get; set; }
        public string LocalCertificateAsString
        {
            get { return LocalCertificate?.Label ?? "<not set>"; }
        }

        public Certificate CaCertificate { get; set; }
        public string CaCertificateAsString
        {
            get { return CaCertificate?.Label ?? "<not set>"; }
        }

        public TlsAuthKey TlsAuthKey { get; set; }
        public string TlsAuthKeyAsString
        {
            // A set key shows its Label followed by its direction, so a key labelled "ta" with
            // direction "1" reads "ta (direction 1)".
            get { return TlsAuthKey != null ? $"{TlsAuthKey.Label} (direction {TlsAuthKey.KeyDirection})" : "<not set>"; }
        }
    }

    /// <summary>
    /// Extends Certificate with a key direction, so the TLS auth key is shown by the same Label as
    /// the other certificates.
    /// </summary>
    public class TlsAuthKey : Certificate
    {
        public string KeyDirection { get; set; }
    }
}
