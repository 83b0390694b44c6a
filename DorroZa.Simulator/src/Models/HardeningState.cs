/*
 * Holds a device's hardening state: its password and the list of insecure protocols that are still
 * enabled.
 */
using System.Collections.Generic;
using DorroZa.Services.TaldeVik.Security;

namespace DorroZa.Simulator.Models
{
    public class HardeningState
    {
        private const string DefaultPassword = "velnotix";
        /// <summary>
        /// A new state starts with the default password constant and four insecure protocols
        /// enabled. UsesDefaultPassword stays true until Password is set to a different string.
        /// </summary>
        public HardeningState()
        {
            Password = DefaultPassword;
            EnabledProtocols = new List<InsecureProtocol>
            {
                InsecureProtocol.Telnet,
                InsecureProtocol.Snmp,
                InsecureProtocol.HttpServer,
                InsecureProtocol.Ftp
            };
        }

        public string Password { get; set; }


        public bool UsesDefaultPassword => Password == DefaultPassword;

        public IList<InsecureProtocol> EnabledProtocols { get; set; }
    }
}
