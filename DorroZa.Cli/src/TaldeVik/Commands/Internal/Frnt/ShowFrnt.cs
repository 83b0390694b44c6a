/*
 * Enters the frnt context from /config and checks the first output line to see whether that entry
 * just switched FRNT on. Otherwise it runs "show" and parses the Mode and Ring ports lines into a
 * FrntConfiguration. The finally block leaves frnt-1 through AbortContext on every path, including
 * the early null return and parse errors. Ring ports are resolved against the known port set
 * passed to the constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using DorroZa.Cli.Commands.Exceptions;
using DorroZa.Cli.TaldeVik.Commands.Dto;
using DorroZa.Common;

namespace DorroZa.Cli.TaldeVik.Commands.Internal.Frnt
{
    /// <summary>
    /// Reads the FRNT mode and ring ports of the first FRNT instance. Starts and ends in /config;
    /// returns null when FRNT is not configured. Couplings are read by ShowCoupling.
    /// </summary>
    public class ShowFrnt : Command<FrntConfiguration>
    {
        /// <summary>
        /// Known ports, used to turn the listed ring ports into single port names.
        /// </summary>
        private readonly ISet<SingleTaldeVikPortName> m_allPorts;

        /// <summary>
        /// Matches "Mode : value" lines; the value runs to the end of the line and is normalized by
        /// ParseMode.
        /// </summary>
        private static readonly Regex s_rxMode = new Regex(@"^\s*Mode\s*:\s*(?<mode>.*)$", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);

        private static readonly Regex s_rxRingPorts = new Regex(@"^\s*Ring ports\s*:\s*(?<portList>.*)$", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);

        public ShowFrnt(ISet<SingleTaldeVikPortName> allPorts)
        {
            if (allPorts == null) throw new ArgumentNullException(nameof(allPorts));

            m_allPorts = allPorts;
        }

        public override FrntConfiguration Execute()
        {
            // Entering the context activates FRNT when it was off; the abort below undoes that.
            var enterOutput = Exec("frnt", "/config", "/config/frnt-1");
            try
            {
                // Only the first line of the entry output is checked; empty output counts as FRNT
                // already active.
                if (enterOutput.Count > 0 && enterOutput[0].StartsWith("Activating FRNT", StringComparison.OrdinalIgnoreCase))
                {
                    return null;
                }

                return ParseOutput(Exec("show", "/config/frnt-1", "/config/frnt-1"));
            }
            finally
            {
                // Aborts only while the session is still in frnt-1, so no abort is ever sent from
                // some other context.
                if (Session.CurrentContext.Path == "/config/frnt-1")
                {
                    AbortContext();
                }
            }
        }

        private FrntConfiguration ParseOutput(IList<string> lines)
        {
            var configuration = new FrntConfiguration();

            foreach (var line in lines)
            {
                CheckCancellation();

                // Lines matching neither pattern are ignored. A repeated Mode or Ring ports line
                // overwrites the earlier value, and a missing one leaves the property at its
                // default.
                Match match;
                if ((match = s_rxMode.Match(line)).Success)
                {
                    configuration.Mode = ParseMode(match.Groups["mode"].Value, lines);
                }
                else if ((match = s_rxRingPorts.Match(line)).Success)
                {
                    SingleTaldeVikPortName[] ports;
                    try
                    {
                        // Parsing and resolving share one try, so a FormatException from either is
                        // reported together with the output.
                        ports = PortNameParser.ResolvePortNames(PortNameParser.ParseTaldeVikPorts(match.Groups["portList"].Value, OsVersion), m_allPorts).ToArray();
                    }
                    catch (FormatException e)
                    {
                        throw new CommandErrorException(e.Message, lines);
                    }

                    // The first port is the M-port, a second one the N-port.
                    if (ports.Length > 2)
                    {
                        throw new CommandErrorException("Expected at most two ports for FRNT configuration.", lines);
                    }
                    // ElementAtOrDefault gives null for missing entries: a single port sets only
                    // M, and an empty list leaves both null.
                    configuration.PortMName = ports.ElementAtOrDefault(0);
                    configuration.PortNName = ports.ElementAtOrDefault(1);
                }
            }

            return configuration;
        }

        /// <summary>
        /// "Focal point" (or "focal-point") and "Member"; anything else is an error.
        /// </summary>
        private static FrntMode ParseMode(string mode, IList<string> lines)
        {
            // Spaces and dashes are removed and the case folded, so "Focal point", "focal-point"
            // and "FOCALPOINT" all become "focalpoint".
            switch (mode.Trim().Replace(" ", "").Replace("-", "").ToLower())
            {
                case "focalpoint":
                    return FrntMode.FocalPoint;
                case "member":
                    return FrntMode.Member;
                default:
                    throw new CommandErrorException($"Unknown FRNT mode: {mode}", lines);
            }
        }
    }
}
