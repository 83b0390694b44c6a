/*
 * Runs "show coupling" inside frnt-1 and turns each output row that looks like a port followed by
 * a number into an uplink. Rows that don't fit the pattern are skipped. A row whose port can't be
 * parsed, or isn't among the ports given to the constructor, aborts the whole read with a
 * CommandErrorException carrying all output lines. The command neither enters nor leaves the
 * context, so the session must already be in frnt-1.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using DorroZa.Cli.Commands.Exceptions;
using DorroZa.Common;

namespace DorroZa.Cli.TaldeVik.Commands.Internal.Coupling
{
    /// <summary>
    /// Reads the coupling uplinks of the FRNT instance from "show coupling"; runs in
    /// /config/frnt-1. Returns null when no uplink is configured.
    /// </summary>
    public class ShowCoupling : Command<Dto.Coupling>
    {
        /// <summary>
        /// The known ports; every uplink read must be one of them.
        /// </summary>
        private readonly ISet<SingleTaldeVikPortName> m_allPorts;

        /// <summary>
        /// One row per uplink: the port, then its priority, for example "Eth 3 128".
        /// </summary>
        private static readonly Regex s_rxUplinkLine = new Regex(@"^\s*(?<port>.+?)\s+(?<priority>[0-9]+)\s*$", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);

        public ShowCoupling(ISet<SingleTaldeVikPortName> allPorts)
        {
            if (allPorts == null) throw new ArgumentNullException(nameof(allPorts));

            m_allPorts = allPorts;
        }

        public override Dto.Coupling Execute()
        {
            // The two paths are the context the command must run in and the one it must end in;
            // both are frnt-1, so the session stays put.
            var lines = Exec("show coupling", "/config/frnt-1", "/config/frnt-1");
            var coupling = new Dto.Coupling();

            foreach (var line in lines)
            {
                CheckCancellation();

                var match = s_rxUplinkLine.Match(line);
                if (!match.Success)
                {
                    // Headers and blank lines end here, e.g. "Port Priority" lacks the trailing
                    // number.
                    continue;
                }

                SingleTaldeVikPortName portName;
                try
                {
                    // The lazy port group stops at the last whitespace before the digits, so "Eth
                    // 3 128" yields port "Eth 3" and priority "128".
                    portName = PortNameParser.ParseSingleTaldeVikPort(match.Groups["port"].Value, PortType.Ethernet, OsVersion);
                }
                catch (FormatException e)
                {
                    // Rethrown with the full output so the failure shows what the device printed.
                    throw new CommandErrorException(e.Message, lines);
                }

                if (!m_allPorts.Contains(portName))
                {
                    throw new CommandErrorException($"{portName} is a coupling port reference to a port that did NOT show up in 'show port detail'", lines);
                }

                // The regex allows only digits in the priority group, so int.Parse sees a plain
                // number.
                coupling.Uplinks.Add(new Dto.Uplink { PortName = portName, Priority = int.Parse(match.Groups["priority"].Value) });
            }

            // No uplinks gives null rather than an empty Coupling, so callers can tell "no
            // coupling" apart from a coupling with rows.
            return coupling.Uplinks.Count == 0 ? null : coupling;
        }
    }
}
