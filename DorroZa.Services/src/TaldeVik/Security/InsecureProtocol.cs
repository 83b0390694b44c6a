namespace DorroZa.Services.TaldeVik.Security
{
    /// <summary>
    /// A management protocol that hardening can turn off.
    /// </summary>
    public enum InsecureProtocol
    {
        Telnet,
        Snmp,
        Http,
        HttpServer,
        Ftp,
        IpConfig
    }
}
