/*
 * Builds a map from port name to port state for a TaldeVik device by running CLI commands and
 * parsing their text output line by line. Execute runs 'show port detail', and ParseOutput turns
 * that output into Port records. ParseOutput then enriches the same dictionary in a fixed order:
 * aggregates are added first, then RSTP flags, FRNT M/N roles and dual-homing flags are set on
 * ports already present. If a later step references a port that was never recorded, the RSTP and
 * FRNT steps throw CommandErrorException, while dual homing skips it. The RSTP, FRNT and
 * dual-homing steps enter configuration contexts and leave them again in finally blocks.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using DorroZa.Cli.Commands;
using DorroZa.Cli.Commands.Exceptions;
using DorroZa.Cli.TaldeVik.Commands.Dto;
using DorroZa.Common;

namespace DorroZa.Cli.TaldeVik.Commands.Internal
{
    /// <summary>
    ///     Queries TaldeVik to return the infos of all ports.
    /// </summary>
    public class GetPortDetails : Command<IDictionary<SingleTaldeVikPortName, Port>>
    {
        /// <summary>
        /// Marks the first line of a port record: "eth" or "dsl", an optional space and letter,
        /// then digits, e.g. "Eth 5" or "dsl a12". Case is ignored, and only the start of the line
        /// has to match, so any text after the number is allowed.
        /// </summary>
        private static readonly Regex s_rxRecordStart =
            new Regex(@"^(?<portType>(dsl|eth))\s?[a-z]?[0-9]+",
                RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Singleline);

        /// <summary>
        /// Captures a colon-separated MAC of six hex groups after "MAC :". Group lengths are not
        /// fixed, so short groups such as "0" also match.
        /// </summary>
        private static readonly Regex s_rxMacEntry =
            new Regex(@"^MAC\s+:\s(?<mac>[0-9a-f]+:[0-9a-f]+:[0-9a-f]+:[0-9a-f]+:[0-9a-f]+:[0-9a-f]+)",
                RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Singleline);

        /// <summary>
        /// Captures everything after "Link :" as the state. ParseOutput only acts on up, down and
        /// disabled, so any other text leaves the port unchanged.
        /// </summary>
        private static readonly Regex s_rxLinkEntry =
            new Regex(@"^Link\s+:\s(?<state>.*)",
                RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Singleline);

        /// <summary>
        /// Matches the alternative link line "Link state, uptime : &lt;word&gt;". Only the leading
        /// letters are captured, so "up 3d" yields "up".
        /// </summary>
        private static readonly Regex s_rxLinkStateEntry =
            new Regex(@"^(Link)\s(state,)\s(uptime)\s*:\s(?<state>[a-z]+)",
                RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Singleline);

        /// <summary>
        /// Captures the alarm setting text after "Alarm", with optional spaces around the colon.
        /// </summary>
        private static readonly Regex s_rxAlarmEntry =
            new Regex(@"^Alarm\s*:\s*(?<state>.*)",
                RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Singleline);


        /// <summary>
        /// Matches the header of one aggregate in 'show aggregates', e.g. "Aggregate A2 MAC: ...
        /// Type: static". The aggr group gives the number, and the type group is compared to
        /// "static".
        /// </summary>
        private static readonly Regex s_rxAggregateStart =
            new Regex(@"^Aggregate\s*A(?<aggr>[0-9]+)\s+MAC\:\s*[^\s]+\s+Type\:\s*(?<type>.*)$",
                RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Singleline);

        /// <summary>
        /// Matches a member line under an aggregate header, e.g. "Eth 3". The captured text is
        /// parsed as a port name that defaults to Ethernet.
        /// </summary>
        private static readonly Regex s_rxAggregateMemberPort =
            new Regex(@"^(?<port>(Eth|Dsl)\s+[^\s]+)",
                RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Singleline);

        /// <summary>
        /// Matches one row of 'show stp-port all': a port name with an optional group and
        /// separator, an optional letter prefix and a number, followed by two yes/no columns. For
        /// example, "eth 1/a3 yes no" gives portname "eth 1/a3", enabled yes and admin edge no.
        /// </summary>
        private static readonly Regex s_rxRstpPortLine =
            new Regex(
                @"^(?<portname>(?<portType>(dsl|eth)) ((?<portGroup>[0-9]+)(\/|_))?(?<portNumberPrefix>[a-z]+)?(?<portNumber>[0-9]+))\s+(?<enabled>yes|no)\s+(?<adminEdge>yes|no)",
                RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Singleline);

        /// <summary>
        /// Matches the line listing the FRNT ring ports. The captured list is then validated and
        /// parsed by PortNameParser.
        /// </summary>
        private static readonly Regex s_rxFrntPortsLine =
            new Regex(
                @"^Ring ports\s*:\s*(?<portList>.*)",
                RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Singleline);

        /// <summary>
        /// Matches one dual-homing row, for example "0x1 Enabled 100 ms Eth 1-2". Hexadecimal
        /// digits are accepted after the "0x".
        /// </summary>
        private static readonly Regex s_rxDualhomingLine =
            new Regex(
                @"^(?<id>0x[0-9a-f]+)\s+(Enabled|Disabled)\s+[0-9]+\s+ms\s+(?<ports>.*)",
                RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Singleline);


        /// <summary>
        ///     Executes the current <see cref="Command{T}" />.
        /// </summary>
        /// <returns>The result.</returns>
        public override IDictionary<SingleTaldeVikPortName, Port> Execute()
        {
            // The follow-up queries in ParseOutput depend on the session state left here;
            // GetAggregatePorts checks that the session is still at the root context.
            return ParseOutput(Exec("show port detail", "/", "/"));
        }


        /// <summary>
        /// Walks the output as a small state machine. A record-start line opens a new Port, and the
        /// lines after it fill that port until the next start line. A port enters the result only
        /// when its MAC line is seen, so records without a MAC line are dropped, and a second MAC
        /// line for the same port makes Dictionary.Add throw. Lines before the first record are
        /// ignored.
        /// </summary>
        private IDictionary<SingleTaldeVikPortName, Port> ParseOutput(IList<string> lines)
        {
            var result = new Dictionary<SingleTaldeVikPortName, Port>();

            SingleTaldeVikPortName portName = null;
            Port port = null;

            // Matching uses trimmed copies of the lines, but errors attach the untrimmed list, so
            // the raw output is reported. The Select is lazy, so each line is trimmed as the loop
            // reaches it.
            var trimmedLines = lines.Select(line => line.Trim());
            foreach (var line in trimmedLines)
            {
                // Lets the caller cancel a long parse between lines.
                CheckCancellation();

                // The whole trimmed header line is handed to the port parser, which raises
                // CommandErrorException for names it does not know.
                if (s_rxRecordStart.Match(line).Success)
                {
                    portName = ParsePortName(line, lines);

                    // New ports start as enabled; only a "Link : disabled" line clears IsEnabled.
                    port = new Port
                    {
                        Name = portName,
                        IsEnabled = true,
                    };
                    continue;
                }

                if (port == null)
                {
                    continue;
                }

                Match match;
                // The state "disabled" sets both LinkUp and IsEnabled to false. Any other state
                // leaves both as they were.
                if ((match = s_rxLinkEntry.Match(line)).Success)
                {
                    switch (match.Groups["state"].Value.ToLower())
                    {
                        case "up":
                            port.LinkUp = true;
                            break;

                        case "down":
                            port.LinkUp = false;
                            break;

                        case "disabled":
                            port.LinkUp = port.IsEnabled = false;
                            break;
                    }
                }

                // The "Link state, uptime" form only updates LinkUp; it never marks the port as
                // disabled.
                if ((match = s_rxLinkStateEntry.Match(line)).Success)
                {
                    switch (match.Groups["state"].Value.ToLower())
                    {
                        case "up":
                            port.LinkUp = true;
                            break;

                        case "down":
                            port.LinkUp = false;
                            break;
                    }
                }

                if ((match = s_rxMacEntry.Match(line)).Success)
                {
                    if (portName == null)
                    {
                        throw new CommandErrorException("More than one MAC entry per port is not allowed.", lines);
                    }

                    // The MAC becomes the LLDP port id, and this is the point where the port is
                    // stored under its name.
                    port.LldpPortId = LldpPortId.MacAddress(match.Groups["mac"].Value);
                    result.Add(portName, port);
                }

                // Both "alarm" and "none" count as the link-down alarm being enabled; any other
                // value, including an empty one, disables it.
                if ((match = s_rxAlarmEntry.Match(line)).Success)
                {
                    var alarmStr = match.Groups["state"].Value.Trim().ToLower();
                    if (alarmStr == "alarm" || alarmStr == "none")
                    {
                        port.IsLinkDownAlarmEnabled = true;
                    }
                    else
                    {
                        port.IsLinkDownAlarmEnabled = false;
                    }
                }
            }

            // The order matters: aggregates are added to result before the FRNT and dual-homing
            // steps copy result.Keys into the name sets used to expand port ranges.
            GetAggregatePorts(result);
            GetRstpPortStatus(result);
            GetFrntPortStatus(result);
            GetDualHomingStatus(result);

            return result;
        }

        /// <summary>
        /// Adds one AggregatePort per header line and fills its ComponentPorts from the member
        /// lines that follow. Members are looked up with the dictionary indexer, so a member that
        /// ParseOutput did not record raises KeyNotFoundException.
        /// </summary>
        private void GetAggregatePorts(Dictionary<SingleTaldeVikPortName, Port> allPorts)
        {
            // Requires the session to be at the root context before 'show aggregates' is issued.
            ContextMustBe("/");

            var lines = Exec("show aggregates");

            AggregatePort aggregatePort = null;


            foreach (var line in lines)
            {
                Match m;
                if ((m = s_rxAggregateStart.Match(line)).Success)
                {
                    // Aggregate names use type Aggregate and the number from the header, so "A2"
                    // becomes aggregate 2. IsStatic is true only when the type text is "static",
                    // compared without regard to case.
                    aggregatePort = new AggregatePort
                    {
                        IsStatic = m.Groups["type"].Value.ToLower() == "static",
                        ComponentPorts = new List<Port>(),
                        Name = new SingleTaldeVik4xPortName(PortType.Aggregate, uint.Parse(m.Groups["aggr"].Value))
                    };
                    // Adding the aggregate to allPorts puts it among the names later steps use. A
                    // repeated aggregate number makes Add throw.
                    allPorts.Add(aggregatePort.Name, aggregatePort);
                }
                else if ((m = s_rxAggregateMemberPort.Match(line)).Success)
                {
                    aggregatePort.ComponentPorts.Add(
                        allPorts[PortNameParser.ParseSingleTaldeVikPort(m.Groups["port"].Value, PortType.Ethernet, OsVersion)]);
                }
            }
        }

        /// <summary>
        /// Reads each port's RSTP enabled and admin-edge flags from 'show stp-port all' inside the
        /// spanning-tree config context. If entering the context prints an "activating spanning"
        /// line, both flags are cleared on every port instead. A row that names a port missing from
        /// the result raises CommandErrorException.
        /// </summary>
        private void GetRstpPortStatus(IDictionary<SingleTaldeVikPortName, Port> result)
        {
            try
            {
                var lines = Exec("config spanning-tree", "/", "/config/spanning-tree");

                if (lines.Count > 0 && lines[0].StartsWith("activating spanning", StringComparison.OrdinalIgnoreCase))
                {
                    // RSTP is physically not available on the device
                    foreach (var port in result.Values)
                    {
                        port.Rstp.IsEnabled = false;
                        port.Rstp.IsAdminEdge = false;
                    }

                    return;
                }

                lines = Exec("show stp-port all");

                foreach (var line in lines)
                {
                    Match m;
                    if ((m = s_rxRstpPortLine.Match(line)).Success)
                    {
                        // Only the captured port name is parsed, not the whole row, so the yes/no
                        // columns do not reach the parser.
                        var portName = ParsePortName(m.Groups["portname"].Value, lines);
                        var enabled = m.Groups["enabled"].Value.Equals("yes", StringComparison.OrdinalIgnoreCase);
                        var adminEdge = m.Groups["adminEdge"].Value.Equals("yes", StringComparison.OrdinalIgnoreCase);

                        // The lookup needs the parsed name to equal the key created in
                        // ParseOutput.
                        if (result.TryGetValue(portName, out Port o))
                        {
                            o.Rstp.IsEnabled = enabled;
                            o.Rstp.IsAdminEdge = adminEdge;
                        }
                        else
                        {
                            throw new CommandErrorException(
                                $"{portName} is an RSTP port reference to a port that did NOT show up in 'show port detail'",
                                lines);
                        }
                    }
                }
            }
            finally
            {
                // This finally block runs on success, on early return and on exceptions. The first
                // abort leaves the spanning-tree context, and the second leaves any /config
                // context still open, so at most two aborts are issued.
                if (Session.CurrentContext.Path == "/config/spanning-tree")
                {
                    Exec(new AbortContext());
                }

                if (Session.CurrentContext.Path.StartsWith("/config"))
                {
                    Exec(new AbortContext());
                }
            }
        }

        /// <summary>
        /// Marks FRNT ring roles from the "Ring ports" line printed by 'show' in the frnt-1 config
        /// context. One listed port becomes the M-port. With two ports, the first becomes the
        /// M-port and the second the N-port; any other count throws. When no slot is given, ports
        /// are matched by number, type and prefix; otherwise by slot, number and prefix. The first
        /// match in dictionary order is taken.
        /// </summary>
        private void GetFrntPortStatus(IDictionary<SingleTaldeVikPortName, Port> result)
        {
            // Declared outside the try so the FormatException handler can attach the output. It is
            // still null if the failure happens before 'show' runs.
            IList<string> lines = null;
            try
            {
                var configLines = Exec("config frnt", "/", "/config/frnt-1");

                if (configLines.Count > 0 && configLines[0].StartsWith("activating frnt", StringComparison.OrdinalIgnoreCase))
                {
                    // ERPS/FRNT is physically not available on the device
                    foreach (var port in result.Values)
                    {
                        port.Frnt.IsMPort = false;
                        port.Frnt.IsNPort = false;
                    }

                    return;
                }

                // Takes a snapshot of the known names, used to expand port ranges into concrete
                // ports.
                var allPorts = new HashSet<SingleTaldeVikPortName>(result.Keys);

                lines = Exec("show");

                foreach (var line in lines)
                {
                    Match m;
                    // Lines whose port list PortNameParser rejects are skipped instead of failing.
                    if ((m = s_rxFrntPortsLine.Match(line)).Success &&
                        PortNameParser.IsValidPortList(m.Groups["portList"].Value, OsVersion))
                    {
                        // ToArray forces the lazy FlattenPortNames to run, so errors from ranges
                        // or an ALL reference surface here. A range that covers two known ports
                        // counts as two ports and takes the two-port branch.
                        var ports =
                            FlattenPortNames(
                                    PortNameParser.ParseTaldeVikPorts(m.Groups["portList"].Value, OsVersion).ToArray(),
                                    lines, allPorts)
                                .ToArray();

                        bool isMPort;
                        if (ports.Length == 1)
                        {
                            // "In case only one port is given, its FRNT state (implicit M-port) will be added to the result."
                            isMPort = true;
                        }
                        else if (ports.Length == 2)
                        {
                            // "In case two ports are given, it is assumed that the first port is an M-Port, the second one is an N-Port."
                            isMPort = false;
                        }
                        else
                        {
                            throw new CommandErrorException("Expected one or two ports for FRNT configuration.", lines);
                        }

                        if (isMPort)
                        {
                            Port p1;
                            if (!ports[0].Slot.HasValue)
                            {
                                p1 = result
                                    .Where(p => p.Key.Number == ports[0].Number
                                                && p.Key.Type == ports[0].Type
                                                && p.Key.PortNumberPrefix == ports[0].PortNumberPrefix)
                                    .Select(p => p.Value)
                                    .FirstOrDefault();
                            }
                            else
                            {
                                p1 = result
                                    .Where(p => p.Key.Slot == ports[0].Slot
                                                && p.Key.Number == ports[0].Number
                                                && p.Key.PortNumberPrefix == ports[0].PortNumberPrefix)
                                    .Select(p => p.Value)
                                    .FirstOrDefault();
                            }

                            if (p1 != null)
                            {
                                p1.Frnt.IsMPort = true;
                            }
                            else
                            {
                                throw new CommandErrorException(
                                    $"{ports[0]} is an FRNT port reference to a port that did NOT show up in 'show port detail'",
                                    lines);
                            }
                        }
                        else
                        {
                            // In the two-port case the first port is still marked IsMPort,
                            // following the quoted rule, even though isMPort is false here.
                            Port p1;
                            if (!ports[0].Slot.HasValue)
                            {
                                p1 = result
                                    .Where(p => p.Key.Number == ports[0].Number
                                                && p.Key.Type == ports[0].Type
                                                && p.Key.PortNumberPrefix == ports[0].PortNumberPrefix)
                                    .Select(p => p.Value)
                                    .FirstOrDefault();
                            }
                            else
                            {
                                p1 = result
                                    .Where(p => p.Key.Slot == ports[0].Slot
                                                && p.Key.Number == ports[0].Number
                                                && p.Key.PortNumberPrefix == ports[0].PortNumberPrefix)
                                    .Select(p => p.Value)
                                    .FirstOrDefault();
                            }

                            if (p1 != null)
                            {
                                p1.Frnt.IsMPort = true;
                            }
                            else
                            {
                                throw new CommandErrorException(
                                    $"{ports[0]} is an FRNT port reference to a port that did NOT show up in 'show port detail'",
                                    lines);
                            }

                            // The second listed port becomes the N-port and is looked up the same
                            // way as the first.
                            Port p2;
                            if (!ports[1].Slot.HasValue)
                            {
                                p2 = result
                                    .Where(p => p.Key.Number == ports[1].Number
                                                && p.Key.Type == ports[1].Type
                                                && p.Key.PortNumberPrefix == ports[1].PortNumberPrefix)
                                    .Select(p => p.Value)
                                    .FirstOrDefault();
                            }
                            else
                            {
                                p2 = result
                                    .Where(p => p.Key.Slot == ports[1].Slot
                                                && p.Key.Number == ports[1].Number
                                                && p.Key.PortNumberPrefix == ports[1].PortNumberPrefix)
                                    .Select(p => p.Value)
                                    .FirstOrDefault();
                            }

                            if (p2 != null)
                            {
                                p2.Frnt.IsNPort = true;
                            }
                            else
                            {
                                throw new CommandErrorException(
                                    $"{ports[1]} is an FRNT port reference to a port that did NOT show up in 'show port detail'",
                                    lines);
                            }
                        }
                    }
                }
            }
            catch (FormatException e)
            {
                // Parse errors from the port-name parser are rewrapped together with the command
                // output for context.
                throw new CommandErrorException(e.Message, lines);
            }
            finally
            {
                // Mirrors the RSTP cleanup: at most two aborts bring the session out of frnt-1 and
                // /config.
                if (Session.CurrentContext.Path == "/config/frnt-1")
                {
                    Exec(new AbortContext());
                }

                if (Session.CurrentContext.Path.StartsWith("/config"))
                {
                    Exec(new AbortContext());
                }
            }
        }

        /// <summary>
        /// Sets IsDualHomingPort on every known port listed in a 'show dual-homing' row whose hex
        /// id is at most 256. Unknown ports in a row are ignored rather than raising an error.
        /// </summary>
        private void GetDualHomingStatus(Dictionary<SingleTaldeVikPortName, Port> result)
        {
            var allPorts = new HashSet<SingleTaldeVikPortName>(result.Keys);

            try
            {
                // Enters /config, where the show command below runs.
                Exec("config", "/", "/config");

                var lines = Exec("show dual-homing", "/config", "/config");
                foreach (var line in lines)
                {
                    Match m;
                    // The id is read as hex: "0x1F" parses as 31 and is accepted, while "0x101" is
                    // 257 and the row is skipped.
                    if ((m = s_rxDualhomingLine.Match(line)).Success
                        && uint.Parse(m.Groups["id"].Value.Replace("0x", ""), NumberStyles.HexNumber) <= 256)
                    {
                        // FlattenPortNames is lazy here, so its errors appear while the foreach
                        // below enumerates it.
                        var ports = FlattenPortNames(
                            PortNameParser.ParseTaldeVikPorts(m.Groups["ports"].Value, OsVersion),
                            lines,
                            allPorts);

                        foreach (var port in ports)
                        {
                            if (result.ContainsKey(port))
                            {
                                result[port].IsDualHomingPort = true;
                            }
                        }
                    }
                }
            }
            finally
            {
                // Aborts repeatedly until the session reaches the root context, which covers
                // /config and any deeper context left behind by a failure.
                while (Session.CurrentContext.Path != "/")
                {
                    Exec(new AbortContext());
                }
            }
        }

        /// <summary>
        /// Expands a parsed port list into single port names as a lazy iterator. Untyped ranges and
        /// untyped single names are treated as Ethernet, and ranges are expanded against allPorts
        /// through PortNameParser. A reference to all ports throws CommandErrorException, and any
        /// other kind of name yields nothing.
        /// </summary>
        private IEnumerable<SingleTaldeVikPortName> FlattenPortNames(
            IEnumerable<BasePortName> portNames,
            IEnumerable<string> commandOutput,
            ISet<SingleTaldeVikPortName> allPorts)
        {
            foreach (var portName in portNames)
            {
                switch (portName)
                {
                    case AllPortsName _:
                        throw new CommandErrorException("FRNT ports reference ALL ports.", commandOutput);

                    case UntypedPortNameRange untypedPortNameRange:
                        foreach (var portNumber in PortNameParser.FlattenPortRanges(
                            untypedPortNameRange.ToTypedRange(PortType.Ethernet), allPorts))
                        {
                            yield return portNumber;
                        }

                        break;

                    case TaldeVikPortNameRange taldeVikPortNameRange:
                        foreach (var portNumber in PortNameParser.FlattenPortRanges(taldeVikPortNameRange, allPorts))
                        {
                            yield return portNumber;
                        }

                        break;

                    case UntypedSinglePortName untypedSinglePortName:
                        yield return untypedSinglePortName.ToTypedSinglePortName(PortType.Ethernet);

                        break;

                    case SingleTaldeVikPortName singleTaldeVikPortName:
                        yield return singleTaldeVikPortName;
                        break;
                }
            }
        }


        /// <summary>
        /// Wraps PortNameParser so any parse failure becomes a CommandErrorException carrying the
        /// offending text and the full output. Names without a type default to Ethernet.
        /// </summary>
        private SingleTaldeVikPortName ParsePortName(string portElement, IEnumerable<string> commandOutputLines)
        {
            try
            {
                return PortNameParser.ParseSingleTaldeVikPort(portElement, PortType.Ethernet, OsVersion);
            }
            catch
            {
                throw new CommandErrorException(
                    "Unknown port found in port details output: " + portElement + ".",
                    commandOutputLines);
            }
        }
    }
}
