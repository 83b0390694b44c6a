/*
 * Enters spanning-tree from /config and returns an empty list when that entry reports spanning
 * tree being activated. Otherwise it parses each row of "show stp-port all" into a
 * StpPortConfiguration. Rows that don't match the pattern are skipped, but a port name that can't
 * be parsed fails the whole read with all output lines attached. The finally block aborts the
 * spanning-tree context on every path while the session is still in it.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using DorroZa.Cli.Commands.Exceptions;
using DorroZa.Cli.TaldeVik.Commands.Dto;
using DorroZa.Common;

namespace DorroZa.Cli.TaldeVik.Commands.Internal.Stp
{
    /// <summary>
    /// Reads the per-port spanning-tree settings from "show stp-port all". Starts and ends in
    /// /config.
    /// </summary>
    public class ShowStpPort : Command<IEnumerable<StpPortConfiguration>>
    {
        /// <summary>
        /// One row per port: the port name, then enabled, then admin edge, for example
        /// "Eth 1/2 yes no".
        /// </summary>
        private static readonly Regex s_rxStpPortLine = new Regex(@"^\s*(?<portname>.+?)\s+(?<enabled>yes|no)\s+(?<adminEdge>yes|no)\s*$", RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);

        public override IEnumerable<StpPortConfiguration> Execute()
        {
            var result = new List<StpPortConfiguration>();
            var enterOutput = Exec("spanning-tree", "/config", "/config/spanning-tree");
            try
            {
                // Spanning tree switched off means no port has settings.
                if (enterOutput.Count > 0 && enterOutput[0].StartsWith("Activating spanning-tree", StringComparison.OrdinalIgnoreCase))
                {
                    // An empty list, not null, unlike ShowFrnt.
                    return result;
                }

                var lines = Exec("show stp-port all", "/config/spanning-tree", "/config/spanning-tree");
                foreach (var line in lines)
                {
                    CheckCancellation();

                    // The lazy name group lets names contain spaces, so "Eth 1/2 yes no" gives
                    // name "Eth 1/2", enabled true and admin edge false. Header rows lack the two
                    // yes/no columns and are skipped.
                    var match = s_rxStpPortLine.Match(line);
                    if (!match.Success)
                    {
                        continue;
                    }

                    SingleTaldeVikPortName portName;
                    try
                    {
                        portName = PortNameParser.ParseSingleTaldeVikPort(match.Groups["portname"].Value, PortType.Ethernet, OsVersion);
                    }
                    catch (FormatException e)
                    {
                        throw new CommandErrorException(e.Message, lines);
                    }

                    // The case-insensitive compare matches the regex, which also accepts "YES".
                    result.Add(new StpPortConfiguration(portName,
                        match.Groups["enabled"].Value.Equals("yes", StringComparison.OrdinalIgnoreCase),
                        match.Groups["adminEdge"].Value.Equals("yes", StringComparison.OrdinalIgnoreCase)));
                }

                return result;
            }
            finally
            {
                // Aborts only inside the spanning-tree context, so no abort is ever sent from
                // another context.
                if (Session.CurrentContext.Path == "/config/spanning-tree")
                {
                    AbortContext();
                }
            }
        }
    }
}
