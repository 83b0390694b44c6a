/*
 * Lists device services with implicit values 0 to 5, plus a Running or NotRunning state for them.
 */
namespace DorroZa.Cli.TaldeVik.Commands.Dto
{
    public enum Service
    {
        Http,
        Https,
        Snmp,
        Telnet,
        Ssh,
        /// <summary>
        /// IP configuration via DHCP
        /// </summary>
        IpConfig
    }
    public enum ServiceMode
    {
        Running,
        NotRunning
    }

}
