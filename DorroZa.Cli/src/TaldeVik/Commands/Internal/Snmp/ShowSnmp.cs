using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using DorroZa.Cli.Commands.Exceptions;
using DorroZa.Cli.TaldeVik.Commands.Dto;

namespace DorroZa.Cli.TaldeVik.Commands.Internal.Snmp
{
    /// <summary>
    /// Reads the SNMP communities and trap hosts from the snmp context. Starts and ends in
    /// /config; returns null when SNMP is not configured on the device.
    /// </summary>
    public class ShowSnmp : Command<SnmpConfiguration>
    {
        private static readonly Regex s_rxReadCommunity = new Regex(@"^\s*Read community\s*:\s*(?<value>.*)$", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);
        private static readonly Regex s_rxWriteCommunity = new Regex(@"^\s*Write community\s*:\s*(?<value>.*)$", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);
        private static readonly Regex s_rxTrapCommunity = new Regex(@"^\s*Trap community\s*:\s*(?<value>.*)$", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);

        /// <summary>
        /// One line per trap host, for example "Trap host : 192.0.2.10".
        /// </summary>
        private static readonly Regex s_rxTrapHost = new Regex(@"^\s*Trap host\s*:\s*(?<value>[^\s]+)\s*$", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);

        public override SnmpConfiguration Execute()
        {
            // Entering the snmp context switches SNMP on when it was off and says so; the abort
            // below undoes that, so reading never changes the device.
            var enterOutput = Exec("snmp", "/config", "/config/snmp");
            try
            {
                if (enterOutput.Count > 0 && enterOutput[0].StartsWith("Activating SNMP", StringComparison.OrdinalIgnoreCase))
                {
                    return null;
                }

                return ParseOutput(Exec("show", "/config/snmp", "/config/snmp"));
            }
            finally
            {
                if (Session.CurrentContext.Path == "/config/snmp")
                {
                    AbortContext();
                }
            }
        }

        private SnmpConfiguration ParseOutput(IList<string> lines)
        {
            var configuration = new SnmpConfiguration();
            var trapHosts = new List<IPAddress>();

            foreach (var line in lines)
            {
                CheckCancellation();

                Match match;
                if ((match = s_rxReadCommunity.Match(line)).Success)
                {
                    configuration.ReadOnlyCommunity = ValueOrNull(match);
                }
                else if ((match = s_rxWriteCommunity.Match(line)).Success)
                {
                    configuration.ReadWriteCommunity = ValueOrNull(match);
                }
                else if ((match = s_rxTrapCommunity.Match(line)).Success)
                {
                    configuration.TrapCommunity = ValueOrNull(match);
                }
                else if ((match = s_rxTrapHost.Match(line)).Success)
                {
                    IPAddress address;
                    if (!IPAddress.TryParse(match.Groups["value"].Value, out address))
                    {
                        throw new CommandErrorException($"Invalid trap host address: {match.Groups["value"].Value}", lines);
                    }
                    trapHosts.Add(address);
                }
            }

            // The device keeps up to three trap hosts, in the order they are listed.
            configuration.TrapHost1 = trapHosts.ElementAtOrDefault(0);
            configuration.TrapHost2 = trapHosts.ElementAtOrDefault(1);
            configuration.TrapHost3 = trapHosts.ElementAtOrDefault(2);
            return configuration;
        }

        /// <summary>
        /// An empty value means the community is not set.
        /// </summary>
        private static string ValueOrNull(Match match)
        {
            var value = match.Groups["value"].Value.Trim();
            return value.Length == 0 ? null : value;
        }
    }
}
