/*
 * Reads the switch's forwarding database. Execute first fetches port details to get the set of
 * known port names, then runs "show fdb" and hands the output lines and that name set to
 * ParseOutput. ParseOutput scans every line, turning MAC-table rows into entries and picking up
 * the aging time. ParsePorts splits each row's port column into CPU, range and single port names.
 * A failure while building an entry is rethrown as a CommandErrorException that carries the full
 * output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using DorroZa.Cli.TaldeVik.Commands.Dto;

namespace DorroZa.Cli.TaldeVik.Commands
{
    public class GetForwardingDatabase : Command<ForwardingDatabase>
    {
        public override ForwardingDatabase Execute()
        {
            // Only the keys of the port-detail map are used; they become the name set that port
            // ranges are resolved against in ParsePorts.
            var portDetails = Exec<IDictionary<Common.SingleTaldeVikPortName, Port>>(new Internal.GetPortDetails());
            return ParseOutput(
                Exec("show fdb", "/", "/"),
                new HashSet<Common.SingleTaldeVikPortName>(portDetails.Keys)
            );
        }

        /// <summary>
        /// Matches one MAC-table row: "00:11:22:33:44:55  10  120 s  1/1, CPU" gives vlan "10",
        /// state "120 s" and ports "1/1, CPU". The "&lt;digits&gt; s" alternative is tried first so
        /// an age with its unit stays one state value; otherwise state is the next non-space token.
        /// </summary>
        private static readonly Regex s_portLine = new Regex(
            "(?<mac>[0-9a-f]{2}:[0-9a-f]{2}:[0-9a-f]{2}:[0-9a-f]{2}:[0-9a-f]{2}:[0-9a-f]{2})\\s+(?<vlan>\\S+)\\s+(?<state>(\\d+ s)|(\\S+))\\s+(?<ports>.*)",
            RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Singleline
        );

        private static readonly Regex s_agingTime = new Regex(
            @"FDB Aging time: (?<age>[\d]+) sec",
            RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Singleline
        );

        private ForwardingDatabase ParseOutput(IList<string> lines, ISet<Common.SingleTaldeVikPortName> allPortNames)
        {
            // 300 seconds stays as the aging time when no line matches s_agingTime.
            var result = new ForwardingDatabase()
            {
                AgingTime = TimeSpan.FromSeconds(300)
            };
            foreach (var line in lines)
            {
                var portMatch = s_portLine.Match(line);
                if (portMatch.Success)
                {
                    try
                    {
                        // ParsePorts is an iterator, so its ArgumentException or number-parse
                        // errors only surface while ToList runs here, inside the try, and are
                        // wrapped like a MAC parse failure.
                        result.Entries.Add(new ForwardingDatabase.Entry()
                        {
                            Mac = new Common.MacAddress(portMatch.Groups["mac"].Value),
                            Vlan = portMatch.Groups["vlan"].Value,
                            State = portMatch.Groups["state"].Value,
                            Ports = ParsePorts(portMatch.Groups["ports"].Value, allPortNames).ToList()
                        });
                    }
                    catch (System.Exception e)
                    {
                        // The new exception keeps the message but attaches all output lines, not
                        // only the failing one.
                        throw new DorroZa.Cli.Commands.Exceptions.CommandErrorException(
                            e.Message,
                            lines
                        );
                    }
                }

                // Both patterns are checked on every line; if several aging lines appear, the last
                // one wins.
                var timeMatch = s_agingTime.Match(line);
                if (timeMatch.Success)
                {
                    result.AgingTime = TimeSpan.FromSeconds(int.Parse(timeMatch.Groups["age"].Value));
                }
            }

            return result;
        }

        /// <summary>
        /// Unanchored, so against "1/1-1/4" it would match just "1/1"; that is why ParsePorts tries
        /// s_portRange first.
        /// </summary>
        private static readonly Regex s_singlePort = new Regex(
            "((?<portSlot>[0-9]+)\\/)?(?<portNumberPrefix>[a-z]+)?(?<portNumber>[0-9]+)",
            RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Singleline
        );
        /// <summary>
        /// For "1/1-1/4": startPortSlot 1, startPortNumber 1, endPortSlot 1, endPortNumber 4; an
        /// optional letter prefix may sit before each number.
        /// </summary>
        private static readonly Regex s_portRange = new Regex(
            "((?<startPortSlot>[0-9]+)\\/)?(?<startPortNumberPrefix>[a-z]+)?(?<startPortNumber>[0-9]+)-((?<endPortSlot>[0-9]+)\\/)?(?<endPortNumberPrefix>[a-z]+)?(?<endPortNumber>[0-9]+)",
            RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Singleline
        );

        private IEnumerable<Common.BasePortName> ParsePorts(string portsString, ISet<Common.SingleTaldeVikPortName> allPortNames)
        {
            var ports = portsString.Split(new[] { ',' }).Select(p => p.Trim());
            foreach (var port in ports)
            {
                // CPU is checked before the regexes because it has no digits and would otherwise
                // fail s_singlePort and throw.
                if (string.Equals(port, "CPU", StringComparison.OrdinalIgnoreCase))
                {
                    yield return new Common.CpuPortName();
                }
                else
                {
                    var rangeMatch = s_portRange.Match(port);
                    if (rangeMatch.Success)
                    {
                        // The range, with its optional start prefix and slots, goes to
                        // FlattenPortRanges together with the known port names, and each name it
                        // returns is yielded.
                        foreach (var portName in Common.PortNameParser.FlattenPortRanges(
                            new Common.UntypedPortNameRange(
                                rangeMatch.Groups["startPortNumberPrefix"].Success ? rangeMatch.Groups["startPortNumberPrefix"].Value : null,
                                uint.Parse(rangeMatch.Groups["startPortNumber"].Value),
                                uint.Parse(rangeMatch.Groups["endPortNumber"].Value),
                                rangeMatch.Groups["startPortSlot"].Success ? (uint?)uint.Parse(rangeMatch.Groups["startPortSlot"].Value) : null,
                                rangeMatch.Groups["endPortSlot"].Success ? (uint?)uint.Parse(rangeMatch.Groups["endPortSlot"].Value) : null
                            ),
                            allPortNames
                        ))
                        {
                            yield return portName;
                        }
                        continue;
                    }
                    // For "2/ge5" this yields prefix "ge", slot 2, number 5; for "12" prefix and
                    // slot are null and number is 12.
                    var singleMatch = s_singlePort.Match(port);
                    if (singleMatch.Success)
                    {
                        yield return new Common.UntypedSinglePortName(
                            singleMatch.Groups["portNumberPrefix"].Success ? singleMatch.Groups["portNumberPrefix"].Value : null,
                            singleMatch.Groups["portSlot"].Success ? (uint?)uint.Parse(singleMatch.Groups["portSlot"].Value) : null,
                            uint.Parse(singleMatch.Groups["portNumber"].Value)
                        );
                    }
                    else
                    {
                        // Pieces without any digits end here, e.g. the empty piece left by a
                        // trailing comma in "1/1,".
                        throw new ArgumentException(string.Format("Invalid port reference: {0}", port));
                    }
                }
            }
        }
    }
}
