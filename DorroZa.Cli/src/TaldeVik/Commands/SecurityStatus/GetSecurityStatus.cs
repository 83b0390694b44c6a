/*
 * Collects a device's security-related configuration over a CLI session and assembles it into one
 * DeviceData object. Execute drives the run. It reads ports, then AAA settings, then installed
 * certificates, and passes those results into the VLAN, VPN, web-certificate and router readers
 * that refer back to them. Most readers send text commands through RunCommand and pick fields out
 * of the returned lines with the static regexes, usually as case-insensitive key/value
 * dictionaries; others delegate to typed commands through Exec. Readers that need a configuration
 * context run inside ExecuteInContext, which backs the session out to the root path in a finally
 * block. Per-item subcontexts are entered by a command and left with AbortContext in a finally
 * block.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using DorroZa.Cli.TaldeVik.Commands.Dto.SecurityStatus;
using DorroZa.Cli.TaldeVik.Commands.Dto.SecurityStatus.Aaa;
using DorroZa.Cli.TaldeVik.Commands.Dto.SecurityStatus.Aaa.Ieee8021x;
using DorroZa.Cli.TaldeVik.Commands.Dto.SecurityStatus.Aaa.MacFilter;
using DorroZa.Cli.TaldeVik.Commands.Dto.SecurityStatus.Aaa.Radius;
using DorroZa.Cli.TaldeVik.Commands.Dto.SecurityStatus.Aaa.Tacacs;
using DorroZa.Cli.TaldeVik.Commands.Dto.SecurityStatus.Firewall;
using DorroZa.Cli.TaldeVik.Commands.Dto.SecurityStatus.Ppp;
using DorroZa.Cli.TaldeVik.Commands.Dto.SecurityStatus.Routing;
using DorroZa.Cli.TaldeVik.Commands.Dto.SecurityStatus.Snmp;
using DorroZa.Cli.TaldeVik.Commands.Dto.SecurityStatus.Vpn;
using DorroZa.Cli.TaldeVik.Commands.Dto.SecurityStatus.Vpn.Gre;
using DorroZa.Cli.TaldeVik.Commands.Dto.SecurityStatus.Vpn.IpSec;
using DorroZa.Cli.TaldeVik.Commands.Dto.SecurityStatus.Vpn.Ssl;
using DorroZa.Cli.TaldeVik.Commands.Dto.Vlan;
using DorroZa.Cli.TaldeVik.Commands.Internal;
using DorroZa.Common;
using Aaa = DorroZa.Cli.TaldeVik.Commands.Dto.SecurityStatus.Aaa;
using Firewall = DorroZa.Cli.TaldeVik.Commands.Dto.SecurityStatus.Firewall;
using Gre = DorroZa.Cli.TaldeVik.Commands.Dto.SecurityStatus.Vpn.Gre;
using Ieee8021x = DorroZa.Cli.TaldeVik.Commands.Dto.SecurityStatus.Aaa.Ieee8021x;
using IpSec = DorroZa.Cli.TaldeVik.Commands.Dto.SecurityStatus.Vpn.IpSec;
using LocalUser = DorroZa.Cli.TaldeVik.Commands.Dto.SecurityStatus.Aaa.LocalUser;
using MacFilter = DorroZa.Cli.TaldeVik.Commands.Dto.SecurityStatus.Aaa.MacFilter;
using Ppp = DorroZa.Cli.TaldeVik.Commands.Dto.SecurityStatus.Ppp;
using Radius = DorroZa.Cli.TaldeVik.Commands.Dto.SecurityStatus.Aaa.Radius;
using Routing = DorroZa.Cli.TaldeVik.Commands.Dto.SecurityStatus.Routing;
using Ssl = DorroZa.Cli.TaldeVik.Commands.Dto.SecurityStatus.Vpn.Ssl;
using Tacacs = DorroZa.Cli.TaldeVik.Commands.Dto.SecurityStatus.Aaa.Tacacs;
using Vpn = DorroZa.Cli.TaldeVik.Commands.Dto.SecurityStatus.Vpn;

namespace DorroZa.Cli.TaldeVik.Commands.SecurityStatus
{
    public class GetSecurityStatus : Command<DeviceData>
    {
        /// <summary>
        /// Matches a certificate listing line that begins with "Pub" in any letter case and
        /// captures the following non-whitespace token as the label; GetCertificates issues one
        /// detail query per captured label.
        /// </summary>
        static readonly Regex s_certHeaderRegex =
            new Regex(@"^Pub\s+(?<label>[^\s]+)",
                      RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Singleline);

        /// <summary>
        /// Captures everything after "Subject:" plus one whitespace character as the subject text;
        /// leading indentation before the key is allowed.
        /// </summary>
        static readonly Regex s_certSubjectRegex =
            new Regex(@"^\s*Subject\:\s(?<subject>.*)",
                      RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Singleline);

        /// <summary>
        /// The Not Before and Not After patterns allow spaces before the colon; the captured
        /// remainder goes to ParseCertDateTime, so it must fit the date pattern below or parsing
        /// throws.
        /// </summary>
        static readonly Regex s_certNotBefore =
            new Regex(@"^\s*Not Before\s*\:\s(?<not_before>.*)",
                      RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Singleline);

        static readonly Regex s_certNotAfter =
            new Regex(@"^\s*Not After\s*\:\s(?<not_after>.*)",
                      RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Singleline);

        /// <summary>
        /// Reads a three-letter month, a one- or two-digit day, a two-digit hh:mm:ss time, a
        /// four-digit year and any trailing text as tz. Several spaces are allowed only after the
        /// month, so a space-padded single-digit day still matches.
        /// </summary>
        static readonly Regex s_rxDateTime =
            new Regex(@"^(?<month>[a-z]{3})\s+(?<day>[0-9]{1,2})\s(?<hour>[0-9]{2})\:(?<minute>[0-9]{2})\:(?<second>[0-9]{2})\s(?<year>[0-9]{4})\s(?<tz>.*)",
                      RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Singleline);

        /// <summary>
        /// Issues one "show cert" listing, then one "show cert &lt;label&gt;" query per header line
        /// found. The result keeps the listing order and costs one extra command per certificate. A
        /// listing with no header lines gives an empty array.
        /// </summary>
        Certificate[] GetCertificates()
        {
            var certCommand = RunCommand("show cert");

            return certCommand
                .Select(line => s_certHeaderRegex.Match(line))
                .Where(m => m.Success)
                .Select(m => GetCertificate(m.Groups["label"].Value))
                .ToArray();
        }

        /// <summary>
        /// Starts from the label alone and fills Subject, ValidFrom and ValidTo from whichever
        /// lines match. Each line is tried against the three patterns in turn, and the first hit
        /// skips the rest for that line. A field with no matching line keeps its default value, and
        /// a field that appears twice ends with its last occurrence.
        /// </summary>
        Certificate GetCertificate(string label)
        {
            var result = RunCommand($"show cert {label}");

            var cert = new Certificate {
                Label = label
            };

            foreach (var line in result) {
                var match = s_certSubjectRegex.Match(line);
                if (match.Success) {
                    cert.Subject = match.Groups["subject"].Value;
                    continue;
                }

                match = s_certNotBefore.Match(line);
                if (match.Success) {
                    cert.ValidFrom = ParseCertDateTime(match.Groups["not_before"].Value);
                    continue;
                }

                match = s_certNotAfter.Match(line);
                if (match.Success) {
                    cert.ValidTo = ParseCertDateTime(match.Groups["not_after"].Value);
                    continue;
                }
            }

            return cert;
        }

        /// <summary>
        /// The clock fields are built as UTC, whatever the tz group holds, and then converted to
        /// the local zone of the machine running this code. If the text does not match at all, the
        /// month group is empty and ParseMonth throws FormatException before any int.Parse runs.
        /// </summary>
        DateTime ParseCertDateTime(string text)
        {
            var match = s_rxDateTime.Match(text);
            var month = ParseMonth(match.Groups["month"].Value);
            var localTime = new DateTime(
                int.Parse(match.Groups["year"].ToString()),
                month,
                int.Parse(match.Groups["day"].ToString()),
                int.Parse(match.Groups["hour"].ToString()),
                int.Parse(match.Groups["minute"].ToString()),
                int.Parse(match.Groups["second"].ToString()),
                DateTimeKind.Utc);
            return localTime.ToLocalTime();
        }

        /// <summary>
        /// Maps a three-letter English month abbreviation to 1 through 12 without regard to case;
        /// for example "Sep" lowers to "sep" and returns 9. Any other text, including an empty
        /// string, throws FormatException.
        /// </summary>
        int ParseMonth(string value)
        {
            switch(value.ToLower()) {
                case("jan"): return 1;
                case("feb"): return 2;
                case("mar"): return 3;
                case("apr"): return 4;
                case("may"): return 5;
                case("jun"): return 6;
                case("jul"): return 7;
                case("aug"): return 8;
                case("sep"): return 9;
                case("oct"): return 10;
                case("nov"): return 11;
                case("dec"): return 12;
                default: throw new FormatException($"'{value}' is not a month name.");
            }
        }

        /// <summary>
        /// Reads the web server's certificate label inside /config/web. The output must be exactly
        /// one line, because Single throws on zero or several lines. "Disabled" yields null, and so
        /// does a label that is not among the certificates already read, so no further certificate
        /// query is issued here.
        /// </summary>
        Certificate GetWebCertificate(Certificate[] allCertificates)
        {
            return ExecuteInContext("/config/web", () => {
                var certLabel = RunCommand("show certificate").Single().Trim();
                if (certLabel == "Disabled") {
                    return null;
                }

                return allCertificates.FirstOrDefault(c => c.Label == certLabel);
            });
        }


        /// <summary>
        /// Reads routing data once through the typed GetRouterSettings command, passing the port
        /// set straight to it, and hands that single result to both the OSPF and RIP mappers.
        /// </summary>
        Routing.Settings GetRouterSettings(ISet<SingleTaldeVikPortName> allPorts)
        {
            var ri = Exec(new GetRouterSettings(allPorts));

            return new Routing.Settings {
                Ospf              = GetOspfSettings(ri),
                Rip               = GetRipSettings(ri),
                Vrrp              = GetVrrpSettings(),
                IpForwarding      = GetIpForwarding(),
                StaticRoutes      = GetStaticRoutes().ToArray(),
                MulticastRoutes   = GetMulticastRoutes().ToArray()
            };
        }

        VrrpSettings GetVrrpSettings()
        {
            return null;
        }

        IpForwarding GetIpForwarding()
        {
            return null;
        }

        IEnumerable<StaticRoute> GetStaticRoutes()
        {
            yield break;
        }

        IEnumerable<MulticastRoute> GetMulticastRoutes()
        {
            yield break;
        }

        /// <summary>
        /// Returns null when OSPF is off. Otherwise it builds a new dictionary with the same
        /// interface keys and converts each authentication object through ToEnum.
        /// </summary>
        OspfSettings GetOspfSettings(Dto.RouterSettings otherSettings)
        {
            if (!otherSettings.OspfSettings.IsEnabled) {
                return null;
            }

            var ospf = new OspfSettings {
                AuthSettingsPerInterface = otherSettings.OspfSettings.AuthSettingsPerInterface
                                                                     .ToDictionary(kvp => kvp.Key, kvp => ToEnum(kvp.Value))
            };

            return ospf;
        }

        /// <summary>
        /// Same shape as GetOspfSettings but reads the RIP part of the shared router data; a
        /// disabled RIP yields null.
        /// </summary>
        RipSettings GetRipSettings(Dto.RouterSettings otherSettings)
        {
            if (!otherSettings.RipSettings.IsEnabled) {
                return null;
            }

            var rip = new RipSettings {
                AuthSettingsPerInterface = otherSettings.RipSettings.AuthSettingsPerInterface
                                                                    .ToDictionary(kvp => kvp.Key, kvp => ToEnum(kvp.Value))
            };

            return rip;
        }

        /// <summary>
        /// Chooses by runtime type: the no-authentication type gives None, the plain-text type
        /// gives PlainText, and any other object falls through to Md5.
        /// </summary>
        RouterAuthentication ToEnum(Dto.RouterAuthentication argValue)
        {
            if (argValue is Dto.NoRouterAthentication) {
                return RouterAuthentication.None;
            }

            if (argValue is Dto.PlainTextRouterAuthentication) {
                return RouterAuthentication.PlainText;
            }

            return RouterAuthentication.Md5;
        }

        /// <summary>
        /// Moves to the given context, runs the callback, and in finally aborts repeatedly until
        /// the session path is "/" again, even when the callback throws. A lazy sequence returned
        /// by the callback that still has commands to issue must be materialized inside the
        /// callback, or those commands would run after the reset.
        /// </summary>
        T ExecuteInContext<T>(string context, Func<T> func)
        {
            GoToContext(context);
            try {
                return func();
            } finally {
                // Loops instead of aborting once because a callback may have descended into nested
                // subcontexts that are still open.
                while (Session.CurrentContext.Path != "/") {
                    AbortContext(true);
                }
            }
        }

        /// <summary>
        /// Variant that enters the context by running a command, then checks through ContextMustBe
        /// that the session reached the expected path before calling the callback; the reset to the
        /// root works as in the other overload.
        /// </summary>
        T ExecuteInContext<T>(string path, string command, Func<T> func)
        {
            RunCommand(command);
            ContextMustBe(path);
            try {
                return func();
            } finally {
                while (Session.CurrentContext.Path != "/") {
                    AbortContext(true);
                }
            }
        }

        /// <summary>
        /// Sends raw CLI text through Exec with both extra arguments null and returns the output
        /// lines.
        /// </summary>
        IEnumerable<string> RunCommand(string command)
        {
            return Exec(command, null, null);
        }

        /// <summary>
        /// Builds one Port per port-details entry. PortId holds the LLDP port id, which the VLAN
        /// mapping uses to find ports, and Name is the value the MAC filter entries are matched
        /// against.
        /// </summary>
        Port[] GetPorts()
        {
            return Exec(new GetPortDetails())
                .Select(pd => new Port {
                    PortId = pd.Value.LldpPortId,
                    IsEnabled = pd.Value.IsEnabled,
                    IsUp = pd.Value.LinkUp,
                    Name = pd.Value.Name
                })
                .ToArray();
        }

        /// <summary>
        /// Maps each VLAN configuration, linking ports by LLDP id and AAA objects by instance id,
        /// so ports and aaa must already be read. Every port lookup uses Single, so an id with no
        /// matching port, or one shared by two ports, throws InvalidOperationException.
        /// </summary>
        Vlan[] GetVlans(IReadOnlyList<Port> ports, Aaa.Settings aaa)
        {
            return Exec(new GetVlanConfigurations())
                .Configurations
                .Select(c => new Vlan {
                    Vid                = c.Vid,
                    EnabledServices    = MakeEnabledServicesArray(c.Interface),
                    AssignedPorts      = MakeAssignedPortsArray(ports, c),
                    MacFilterList      = GetMacFilterList(aaa, c.MacAuthInstance),
                    Ieee8021xInstance  = GetIeeeInstance(aaa, c.Dot8021xInstance),
                    PortAccessExcludedPorts = c.Dot8021xExclusionPorts
                                               .Select(p => ports.Single(dto => dto.PortId == p.LldpPortId))
                                               .ToArray(),
                    InterfaceAddresses = MakeAddressArray(c.Interface)
                })
                .ToArray();
        }

        /// <summary>
        /// A VLAN without an interface gets an empty array. A 4X interface contributes its primary
        /// address and then its secondary address, skipping nulls. Any other interface is cast to
        /// the 5X type and its address list is copied, so an interface of a third type throws
        /// InvalidCastException.
        /// </summary>
        CidrAddress[] MakeAddressArray(Interface @interface)
        {
            if (@interface == null) {
                return new CidrAddress[0];
            }

            var addresses = new List<CidrAddress>();
            if (@interface is TaldeVik4XInterface os4) {
                if (os4.PrimaryAddress != null) {
                    addresses.Add(os4.PrimaryAddress);
                }

                if (os4.SecondaryAddress != null) {
                    addresses.Add(os4.SecondaryAddress);
                }
            } else {
                addresses.AddRange(((TaldeVik5XInterface)@interface).Addresses);
            }

            return addresses.ToArray();
        }

        /// <summary>
        /// Tagged ports come first and untagged ports after them, each group in configuration
        /// order. A port listed in both groups appears twice, once with each IsTagged value.
        /// </summary>
        VlanPort[] MakeAssignedPortsArray(IReadOnlyList<Port> ports, Dto.Vlan.Configuration configuration)
        {
            var tagged = configuration
                .TaggedPorts
                .Select(p => new VlanPort {
                    IsTagged = true,
                    Port     = ports.Single(dto => dto.PortId == p.LldpPortId)
                })
                .ToArray();

            var untagged = configuration
                .UntaggedPorts
                .Select(p => new VlanPort {
                    IsTagged = false,
                    Port     = ports.Single(dto => dto.PortId == p.LldpPortId)
                })
                .ToArray();

            return tagged.Concat(untagged).ToArray();
        }

        /// <summary>
        /// Service names are added in a fixed order: http, https, ipconfig, snmp, ssh, telnet.
        /// ipconfig can appear only for a 4X interface, because the null-conditional test is false
        /// for any other type. A missing interface gives an empty array.
        /// </summary>
        string[] MakeEnabledServicesArray(Interface @interface)
        {
            if (@interface == null) {
                return new string[0];
            }

            var services = new List<string>();

            if (@interface.IsHttpEnabled) {
                services.Add("http");
            }

            if (@interface.IsHttpsEnabled) {
                services.Add("https");
            }

            var os4xIface = @interface as TaldeVik4XInterface;
            if (os4xIface?.IsIpConfigEnabled == true) {
                services.Add("ipconfig");
            }

            if (@interface.IsSnmpEnabled) {
                services.Add("snmp");
            }

            if (@interface.IsSshEnabled) {
                services.Add("ssh");
            }

            if (@interface.IsTelnetEnabled) {
                services.Add("telnet");
            }

            return services.ToArray();
        }

        /// <summary>
        /// A null instance id means the VLAN has no MAC filtering and gives null. Otherwise exactly
        /// one AAA list must carry that id, or Single throws.
        /// </summary>
        MacFilter.List GetMacFilterList(Aaa.Settings aaa, uint? instanceId)
        {
            return instanceId == null ? null : aaa.MacFilterLists.Single(l => l.Id == instanceId.Value);
        }

        /// <summary>
        /// Any non-null id returns the one 802.1x settings object held in aaa, so every VLAN that
        /// has an id shares that same object.
        /// </summary>
        Ieee8021x.Settings GetIeeeInstance(Aaa.Settings aaa, uint? instanceId)
        {
            return instanceId == null ? null : aaa.Ieee8021xSettings;
        }

        /// <summary>
        /// Joins the firewall output lines with CRLF into one string and stores it as raw CLI text
        /// after passing it through FilterFirewallOutput.
        /// </summary>
        Firewall.Settings GetFirewall()
        {
            return new Firewall.Settings {
                CliOutput = FilterFirewallOutput(string.Join("\r\n", RunCommand("show firewall")))
            };
        }

        /// <summary>
        /// Output that begins with the VFS path error, in any letter case, is replaced by "Not
        /// supported."; any other text passes through unchanged.
        /// </summary>
        string FilterFirewallOutput(string output)
        {
            if (output.StartsWith("show: VFS path does not exist", StringComparison.OrdinalIgnoreCase)) {
                return "Not supported.";
            }

            return output;
        }

        /// <summary>
        /// Lists PPPoE instances inside /config and copies their numeric ids to an array before the
        /// per-id queries run. The loop then reads each instance in id-list order while still
        /// inside the context.
        /// </summary>
        Ppp.PppoeSettings[] GetPppoeSettings()
        {
            return ExecuteInContext("/config", () => {
                var pppIdList = RunCommand("show pppoe")
                               .Select(line => s_rxPppoeIdEntry.Match(line))
                               .Where(m => m.Success)
                               .Select(m => int.Parse(m.Groups["id"].Value))
                               .ToArray();

                var list = new List<Ppp.PppoeSettings>();
                foreach (var id in pppIdList) {
                    list.Add(GetPppoeSettings(id));
                }

                return list.ToArray();
            });
        }

        /// <summary>
        /// Same pattern as the PPPoE reader, applied to modem instances. The ids are taken from any
        /// line that starts with digits.
        /// </summary>
        Ppp.ModemSettings[] GetModemSettings()
        {
            return ExecuteInContext("/config", () => {
                var modemIdList = RunCommand("show modem")
                                .Select(line => s_rxModemIdEntry.Match(line))
                                .Where(m => m.Success)
                                .Select(m => int.Parse(m.Groups["id"].Value))
                                .ToArray();

                var list = new List<Ppp.ModemSettings>();
                foreach (var id in modemIdList) {
                    list.Add(GetModemSettings(id));
                }

                return list.ToArray();
            });
        }

        /// <summary>
        /// A modem list row is any line that starts with digits, and those digits are the id, so a
        /// header row that starts with a number would also be taken as an id.
        /// </summary>
        static readonly Regex s_rxModemIdEntry =
            new Regex(@"^(?<id>[0-9]+)",
                      RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Singleline);

        /// <summary>
        /// Splits a line at its first colon, because the key cannot contain one; the value keeps
        /// any later colons. The readers trim both sides.
        /// </summary>
        static readonly Regex s_modemKvpLine =
            new Regex(@"^(?<key>[^\:]+)\:(?<value>.*)",
                      RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Singleline);

        /// <summary>
        /// Turns the "show modem &lt;id&gt;" key/value lines into a case-insensitive dictionary,
        /// and a key repeated in the output makes ToDictionary throw ArgumentException. Keys read
        /// through the indexer are required and throw KeyNotFoundException when absent. The init
        /// and dial strings are optional and have surrounding double quotes stripped.
        /// </summary>
        Ppp.ModemSettings GetModemSettings(int id)
        {
            var data = RunCommand($"show modem {id}")
                      .Select(line => s_modemKvpLine.Match(line))
                      .Where(m => m.Success)
                      .ToDictionary(
                          m => m.Groups["key"].Value.Trim(),
                          m => m.Groups["value"].Value.Trim(),
                          StringComparer.OrdinalIgnoreCase);

            var settings = new Ppp.ModemSettings();
            settings.IsEnabled = data["Status"].ToLower() == "enabled";
            settings.SerialPort = data["Serial port"];
            settings.DialMode = PppParseDialMode(data["Dial mode"]);
            settings.InitString = data.ContainsKey("Init string") ? data["Init string"].Trim('"') : null;
            settings.DialString = data.ContainsKey("Dial string") ? data["Dial string"].Trim('"') : null;

            // The link block is built the same way in the PPPoE reader: "none" as the local IP
            // gives null, and the Identity value supplies both the user name and the
            // default-password flag.
            settings.PppLinkSettings = new Ppp.PppLinkSettings {
                Username = PppParseUsername(data["Identity"]),
                UsesDefaultPassword = PppUsesDefaultPassword(data["Identity"]),
                AaaMethod = data["Peer AAA"],
                AuthProtocol = PppParseAuthProtocol(data["Auth. protocols"]),
                Crypto = PppParseCrypto(data["Encryption"]),
                DialOnDemand = data["Dial on demand"],
                MruNegotiation = data["MRU negotiation"].ToLower() == "enabled",
                ProxyArp = data["Proxy ARP"].ToLower() == "enabled",
                LocalAddress = data["Local IP"].ToLower() == "none" ? null : System.Net.IPAddress.Parse(data["Local IP"]),
                RemoteAddressRange = PppParseAddressRange(data["Remote IP"]),
                DnsServers = PppParseAddressList(data["Name Server"])
            };

            return settings;
        }

        /// <summary>
        /// Compares the lower-cased text with three labels, each giving one direction. Any other
        /// text, whatever it says, is read as In | Out.
        /// </summary>
        DialMode PppParseDialMode(string text)
        {
            if (text.ToLower() == "null-modem") {
                return DialMode.NullModem;
            }

            if (text.ToLower() == "dial-in") {
                return DialMode.In;
            }

            if (text.ToLower() == "dial-out") {
                return DialMode.Out;
            }

            return DialMode.In | DialMode.Out;
        }

        /// <summary>
        /// A PPPoE list row needs a numeric id, two alphanumeric columns and further text, which
        /// keeps header and separator rows out of the id list.
        /// </summary>
        static readonly Regex s_rxPppoeIdEntry =
            new Regex(@"^(?<id>[0-9]+)\s+([a-z0-9]+)\s+([a-z0-9]+)\s+.*",
                      RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Singleline);

        /// <summary>
        /// Uses the same case-insensitive dictionary rules as the modem reader. IsServer is true
        /// only for the mode value "server", and the service name is required, with its quotes
        /// stripped.
        /// </summary>
        Ppp.PppoeSettings GetPppoeSettings(int id)
        {
            var data = RunCommand($"show pppoe {id}")
                      .Select(line => s_pppoeKvpLine.Match(line))
                      .Where(m => m.Success)
                      .ToDictionary(
                          m => m.Groups["key"].Value.Trim(),
                          m => m.Groups["value"].Value.Trim(),
                          StringComparer.OrdinalIgnoreCase);

            var settings = new Ppp.PppoeSettings();
            settings.IsEnabled = data["Status"].ToLower() == "enabled";
            settings.Interface = data["Interface"];
            settings.IsServer = data["mode"].ToLower() == "server";
            settings.ServiceName = data["Service Name"].Trim('"');

            settings.PppLinkSettings = new Ppp.PppLinkSettings {
                Username = PppParseUsername(data["Identity"]),
                UsesDefaultPassword = PppUsesDefaultPassword(data["Identity"]),
                AaaMethod = data["Peer AAA"],
                AuthProtocol = PppParseAuthProtocol(data["Auth. protocols"]),
                Crypto = PppParseCrypto(data["Encryption"]),
                DialOnDemand = data["Dial on demand"],
                MruNegotiation = data["MRU negotiation"].ToLower() == "enabled",
                ProxyArp = data["Proxy ARP"].ToLower() == "enabled",
                LocalAddress = data["Local IP"].ToLower() == "none" ? null : System.Net.IPAddress.Parse(data["Local IP"]),
                RemoteAddressRange = PppParseAddressRange(data["Remote IP"]),
                DnsServers = PppParseAddressList(data["Name Server"])
            };

            return settings;
        }

        /// <summary>
        /// "none" in any case gives null; otherwise the first space-separated token is the user
        /// name, so "u1 password x" gives "u1".
        /// </summary>
        string PppParseUsername(string text)
        {
            if (text.ToLower() == "none") {
                return null;
            }

            return text.Split(new[] { ' ' })[0];
        }

        /// <summary>
        /// "none" gives false. Otherwise the third space-separated token is compared,
        /// case-sensitively, with a fixed literal; a value with fewer than three tokens throws
        /// IndexOutOfRangeException.
        /// </summary>
        bool PppUsesDefaultPassword(string text)
        {
            if (text.ToLower() == "none") {
                return false;
            }

            return text.Split(new[] { ' ' })[2] == "velnotix";
        }

        /// <summary>
        /// Starts from Auto and ORs in the flag for each recognised lower-cased token, ignoring
        /// unknown tokens. For example, "PAP chap" gives Auto | Pap | Chap, and an empty string
        /// gives Auto alone.
        /// </summary>
        AuthProtocol PppParseAuthProtocol(string text)
        {
            var authProtocol = AuthProtocol.Auto;

            var protocols = text.Split(new[] { ' ' });
            foreach (var protocol in protocols.Select(t => t.ToLower())) {
                switch (protocol) {
                    case ("pap"):
                        authProtocol |= AuthProtocol.Pap;
                        break;
                    case ("chap"):
                        authProtocol |= AuthProtocol.Chap;
                        break;
                    case ("mschap"):
                        authProtocol |= AuthProtocol.MsChap;
                        break;
                    case ("mschap-v2"):
                        authProtocol |= AuthProtocol.MsChapv2;
                        break;
                    case ("auto"):
                        authProtocol |= AuthProtocol.Auto;
                        break;
                }
            }

            return authProtocol;
        }

        /// <summary>
        /// "none" gives None, exactly "mppe-128" gives Mppe128, and any other text falls back to
        /// Mppe40.
        /// </summary>
        Crypto PppParseCrypto(string text)
        {
            if (text.ToLower() == "none") {
                return Crypto.None;
            }

            return text.ToLower() == "mppe-128" ? Crypto.Mppe128 : Crypto.Mppe40;
        }

        /// <summary>
        /// "none" gives null. A single token gives a range whose start and end are the same
        /// address. With two or more tokens the first two are the start and end and the rest are
        /// ignored. A token that is not an address makes IPAddress.Parse throw FormatException.
        /// </summary>
        IPAddressRange PppParseAddressRange(string text)
        {
            if (text.ToLower() == "none") {
                return null;
            }

            var parts = text.Split(new[] { ' ' });
            if (parts.Length == 1) {
                var ipAddress = System.Net.IPAddress.Parse(parts[0]);
                return new IPAddressRange(ipAddress, ipAddress);
            }

            var startAddress = System.Net.IPAddress.Parse(parts[0]);
            var endAddress = System.Net.IPAddress.Parse(parts[1]);

            return new IPAddressRange(startAddress, endAddress);
        }

        /// <summary>
        /// Same first-colon key/value split as the modem pattern, used for PPPoE detail lines.
        /// </summary>
        static readonly Regex s_pppoeKvpLine =
            new Regex(@"^(?<key>[^\:]+)\:(?<value>.*)",
                      RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Singleline);

        /// <summary>
        /// "disabled" gives an empty array. Otherwise the text is split on commas and each part is
        /// trimmed and parsed, so "a, b" yields two addresses, and any part that is not an address
        /// throws FormatException.
        /// </summary>
        System.Net.IPAddress[] PppParseAddressList(string text)
        {
            if (text.ToLower() == "disabled") {
                return new System.Net.IPAddress[0];
            }

            return text.Split(new[] { ',' })
                       .Select(t => t.Trim())
                       .Select(System.Net.IPAddress.Parse)
                       .ToArray();
        }

        Vpn.WeConnect.Settings GetWeConnectVpn()
        {
            return null;
        }

        /// <summary>
        /// A tunnel row starts with an id number after optional indentation.
        /// </summary>
        static readonly Regex s_sslLineStart =
            new Regex(@"^\s*(?<id>\d+)",
                      RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Singleline);

        /// <summary>
        /// Splits SSL detail lines at the first colon into key and value.
        /// </summary>
        static readonly Regex s_sslLineKvp =
            new Regex(@"^(?<key>[^\:]+)\:(?<value>.*)",
                      RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Singleline);

        /// <summary>
        /// Finds the SSL section of the shared tunnel listing. It skips the first line starting
        /// with "ssl" and the two lines after it, drops blank lines, stops at the "gre" heading,
        /// and ends at the first row not led by a number. The ids are produced lazily and each
        /// GetSslVpn call issues commands, so this sequence must be enumerated while the session is
        /// still in the tunnel context.
        /// </summary>
        IEnumerable<Ssl.Settings> GetSslVpns(IEnumerable<string> showTunnelOutput, Certificate[] allCertificates)
        {
            var sslTunnelIds = showTunnelOutput.SkipWhile(line => !line.StartsWith("ssl", StringComparison.OrdinalIgnoreCase))
                                               .Skip(3)
                                               .Where(line => line.Trim() != "")
                                               .TakeWhile(line => !line.StartsWith("gre", StringComparison.OrdinalIgnoreCase))
                                               .Select(line => s_sslLineStart.Match(line))
                                               .TakeWhile(m => m.Success)
                                               .Select(m => int.Parse(m.Groups["id"].Value));

            foreach (var id in sslTunnelIds) {
                yield return GetSslVpn(id, allCertificates);
            }
        }

        /// <summary>
        /// Enters the tunnel subcontext with "ssl &lt;id&gt;" and reads "show" once into an array,
        /// because both the dictionary and the line-based parsers need it. It leaves with
        /// AbortContext(false) in finally, whether parsing succeeds or throws. Server-only and
        /// client-only blocks are null for the other role, so their keys are read only for the
        /// matching role.
        /// </summary>
        Ssl.Settings GetSslVpn(int id, Certificate[] allCertificates)
        {
            RunCommand($"ssl {id}");
            try {
                var result = RunCommand("show").ToArray();
                var data = result.Select(line => s_sslLineKvp.Match(line))
                                 .Where(m => m.Success)
                                 .ToDictionary(m => m.Groups["key"].Value.Trim(),
                                               m => m.Groups["value"].Value.Trim(),
                                               StringComparer.OrdinalIgnoreCase);

                // Any role text other than "client" is treated as a server.
                var isClient = data["Server/Client"].ToLower() == "client";

                // Type and Protocol are normalised to display text: "layer3" reads as routed and
                // anything else as bridged, and "udp" reads as UDP and anything else as TCP. An
                // "auto" outbound interface becomes null, and the keepalive text is parsed
                // separately for its interval and its restart value.
                var settings = new Ssl.Settings
                {
                    Id = int.Parse(data["Tunnel #"]),
                    IsEnabled = data["Status"].ToLower() == "enabled",
                    Description = data["Description"],
                    IsClient = isClient,
                    Type = data["Type"].ToLower() == "layer3" ? "Layer 3 (routed)" : "Layer 2 (bridged)",
                    Protocol = data["Protocol"].ToLower() == "udp" ? "UDP" : "TCP",
                    Port = int.Parse(data["Port"]),
                    OutboundInterface = data["Outbound"]?.ToLower() == "auto" ? null : data["Outbound"],
                    KeepAliveInterval = ParseSslKeepAliveInterval(data["Keepalive"]),
                    KeepAliveRestart = ParseSslKeepAliveRestart(data["Keepalive"]),
                    Compression = data["Compression"],
                    RenegotiationTime = ParseSslRenegotiationTime(data["Renegotiate"]),
                };

                // For a server, "unlimited" max clients gives null and a "disabled" pool gives
                // null; any other value must parse, or the whole read throws.
                settings.ServerNetworkSettings = !isClient ? new ServerNetworkSettings
                {
                    CommonNameBindings = ParseSslCommonBindings(result).ToArray(),
                    ClientToClient = data["Client-to-Client"].ToLower() == "enabled",
                    MaxClientLimit = data["Max clients"].ToLower() == "unlimited" ? (int?) null : int.Parse(data["Max clients"]),
                    Pool = data["Pool"].ToLower() == "disabled" ? null : ParseSslPool(data["Pool"]),
                    PushedNetworks = ParseSslPushedNetworks(result).ToArray()
                } : null;

                settings.ClientNetworkSettings = isClient ? new ClientNetworkSettings {
                    Pull = data["Pull settings"].ToLower() == "enabled",
                    RemotePeer = data["Remote peer"]
                } : null;

                settings.ServerSecuritySettings = !isClient ? new ServerSecuritySettings {
                    ClientAaa = data["Client AAA"].ToLower() == "disabled" ? null : data["Client AAA"],
                } : null;

                settings.ClientSecuritySettings = isClient ? new ClientSecuritySettings {
                    Username = ParseSslUsername(data["Identity"])
                } : null;

                // Duplicate CN is optional and counts as off when its key is absent. Certificates
                // are matched by exact label against the installed list and stay null when no
                // label matches.
                settings.DuplicateCommonName = data.ContainsKey("Duplicate CN") && data["Duplicate CN"].ToLower() == "enabled";
                settings.Crypto = data["Crypto"];
                settings.HashMethod = data["Authentication hash"];
                settings.LocalCertificate = allCertificates.FirstOrDefault(c => c.Label == data["Local certificate"]);
                settings.CaCertificate = allCertificates.FirstOrDefault(c => c.Label == data["CA certificate"]);
                settings.TlsAuthKey = ParseSslTlsAuthKey(data["TLS authentication"], allCertificates);

                return settings;
            } finally {
                AbortContext(false);
            }
        }

        /// <summary>
        /// Reads a binding row: an id, a common name taken lazily up to the first whitespace before
        /// a dotted IPv4 address with a prefix length, and that address.
        /// </summary>
        static readonly Regex s_rxSslCnBinding =
            new Regex(@"^\s*(?<id>[0-9]+)\s+(?<cn>.*?)\s(?<addr>\d+\.\d+\.\d+\.\d+\/\d+)",
                      RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Singleline);

        /// <summary>
        /// Only rows between the first line starting with "===" and the next such line are
        /// considered, and rows that don't match the pattern are skipped silently.
        /// </summary>
        IEnumerable<CommonNameBinding> ParseSslCommonBindings(string[] lines)
        {
            foreach (var line in lines.SkipWhile(l => !l.StartsWith("===")).Skip(1).TakeWhile(l => !l.StartsWith("==="))) {
                var match = s_rxSslCnBinding.Match(line);
                if (match.Success) {
                    yield return new CommonNameBinding {
                        Name = match.Groups["cn"].Value.Trim(),
                        Address = new CidrAddress(match.Groups["addr"].Value.Trim())
                    };
                }
            }
        }

        /// <summary>
        /// Walks the lines as a small state machine. The "Pushed networks" key line supplies the
        /// first network, or ends the sequence when its value is "disabled". Colon-free lines after
        /// it are further networks, and the next line containing a colon ends the sequence. For
        /// "Pushed networks : N1", "   N2", "Pool : P" the result is N1 then N2.
        /// </summary>
        IEnumerable<CidrAddress> ParseSslPushedNetworks(string[] lines)
        {
            var isParsingAddresses = false;
            foreach (var line in lines) {
                if (line.Contains(":")) {
                    var data = line.Split(new[] { ':' }).Select(c => c.Trim()).ToArray();
                    if (data[0].ToLower() == "pushed networks") {
                        if (data[1].ToLower() == "disabled") {
                            yield break;
                        }

                        yield return new CidrAddress(data[1]);
                        isParsingAddresses = true;
                    } else if (isParsingAddresses) {
                        yield break;
                    }
                } else {
                    if (isParsingAddresses) {
                        yield return new CidrAddress(line.Trim());
                    }
                }
            }
        }

        /// <summary>
        /// Splits on single spaces and reads tokens 1 and 3 as numbers, so text shaped like
        /// "interval 10 restart 60" gives interval 10 and restart 60. Fewer than four tokens throws
        /// IndexOutOfRangeException.
        /// </summary>
        IDictionary<string, int> ParseSslKeepAlive(string text)
        {
            var keepAliveData = text.Split(new[] { ' ' });
            return new Dictionary<string, int> {
                { "interval", int.Parse(keepAliveData[1]) },
                { "restart", int.Parse(keepAliveData[3]) }
            };
        }

        /// <summary>
        /// Each accessor parses the full keepalive text, so either one throws if the interval or
        /// the restart token is missing or not numeric.
        /// </summary>
        int ParseSslKeepAliveInterval(string text)
        {
            return ParseSslKeepAlive(text)["interval"];
        }

        int ParseSslKeepAliveRestart(string text)
        {
            return ParseSslKeepAlive(text)["restart"];
        }

        /// <summary>
        /// The leading space-separated token is the number, so "3600 seconds" gives 3600.
        /// </summary>
        int ParseSslRenegotiationTime(string text)
        {
            return int.Parse(text.Split(new[] { ' ' })[0]);
        }

        /// <summary>
        /// Splits the pool text at '-'. The left part is the start address, and the right part is
        /// read in CIDR form and supplies both the end address and the netmask.
        /// </summary>
        Pool ParseSslPool(string text)
        {
            var chunks = text.Split(new[] { '-' });
            var startAddress = System.Net.IPAddress.Parse(chunks[0]);
            var end = new CidrAddress(chunks[1]);
            return new Pool {
                Start = startAddress,
                End = end.IpAddress,
                Netmask = end.Netmask
            };
        }

        /// <summary>
        /// Keeps the text before the first " password ", matched without regard to case. When that
        /// marker is missing, IndexOf returns -1 and Substring throws ArgumentOutOfRangeException.
        /// </summary>
        string ParseSslUsername(string text)
        {
            return text.Substring(0, text.IndexOf(" password ", StringComparison.OrdinalIgnoreCase));
        }

        /// <summary>
        /// Finds "label &lt;name&gt;" anywhere in the text and, when present, a single-digit
        /// direction after it.
        /// </summary>
        static readonly Regex s_rxTlsAuthKey =
            new Regex(@"label\s+(?<label>[^\s]+)(\sdirection\s(?<dir>[0-9]))?",
                      RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Singleline);

        /// <summary>
        /// "none" gives null, and so does a label with no matching installed certificate. Otherwise
        /// the certificate's label, subject and validity are copied. KeyDirection is the captured
        /// digit, or the text "None" when no direction follows the label.
        /// </summary>
        TlsAuthKey ParseSslTlsAuthKey(string text, Certificate[] allCertificates)
        {
            if (text.ToLower() == "none") {
                return null;
            }

            var m = s_rxTlsAuthKey.Match(text);
            var cert = allCertificates.FirstOrDefault(c => c.Label == m.Groups["label"].Value);
            if (cert == null) {
                return null;
            }

            var tlsAuthKey = new TlsAuthKey {
                Label = cert.Label,
                Subject = cert.Subject,
                ValidFrom = cert.ValidFrom,
                ValidTo = cert.ValidTo,
                KeyDirection = m.Groups["dir"].Success ? m.Groups["dir"].Value : "None"
            };

            return tlsAuthKey;
        }

        /// <summary>
        /// Same id pattern as the SSL one, kept as a separate field for GRE rows.
        /// </summary>
        static readonly Regex s_greLineStart =
            new Regex(@"^\s*(?<id>\d+)",
                      RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Singleline);

        /// <summary>
        /// Same first-colon key/value split, used for GRE detail lines.
        /// </summary>
        static readonly Regex s_greLineKvp =
            new Regex(@"^(?<key>[^\:]+)\:(?<value>.*)",
                      RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Singleline);

        /// <summary>
        /// Starts at the first line beginning with "gre", skips it and the two lines after it, and
        /// takes rows while they start with a number. Blank lines are not dropped here, so an empty
        /// line ends the list. As with SSL, the sequence must be enumerated inside the tunnel
        /// context.
        /// </summary>
        IEnumerable<Gre.Settings> GetGreVpns(IEnumerable<string> showTunnelOutput)
        {
            var sslTunnelIds = showTunnelOutput.SkipWhile(line => !line.StartsWith("gre", StringComparison.OrdinalIgnoreCase))
                                               .Skip(3)
                                               .Select(line => s_greLineStart.Match(line))
                                               .TakeWhile(m => m.Success)
                                               .Select(m => int.Parse(m.Groups["id"].Value));

            foreach (var id in sslTunnelIds) {
                yield return GetGreVpn(id);
            }
        }

        /// <summary>
        /// Uses the same enter, show and abort pattern as GetSslVpn. The local and remote addresses
        /// are required and must parse. An "auto" outbound interface gives null, an "inherit" TTL
        /// gives null, and any other TTL must be a number.
        /// </summary>
        Gre.Settings GetGreVpn(int id)
        {
            RunCommand($"gre {id}");
            try {
                var data = RunCommand("show")
                          .Select(line => s_greLineKvp.Match(line))
                          .Where(m => m.Success)
                          .ToDictionary(m => m.Groups["key"].Value.Trim(),
                                        m => m.Groups["value"].Value.Trim(),
                                        StringComparer.OrdinalIgnoreCase);

                var settings = new Gre.Settings {
                    InstanceId = int.Parse(data["Tunnel #"]),
                    IsEnabled = data["Enabled"].ToLower() == "enabled",
                    LocalAddress = System.Net.IPAddress.Parse(data["Local IP address"]),
                    RemoteAddress = System.Net.IPAddress.Parse(data["Remote IP address"]),
                    OutboundInterface = data["Outbound interface"].ToLower() == "auto" ? null : data["Outbound interface"],
                    FixedTtl = data["Fixed TTL"].ToLower() == "inherit" ? (int?) null : int.Parse(data["Fixed TTL"])
                };

                return settings;
            } finally {
                AbortContext(false);
            }
        }

        /// <summary>
        /// Same id pattern as the SSL and GRE ones, for IPsec rows.
        /// </summary>
        static readonly Regex s_ipsecLineStart =
            new Regex(@"^\s*(?<id>\d+)",
                      RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Singleline);

        /// <summary>
        /// Same first-colon key/value split, for IPsec detail lines.
        /// </summary>
        static readonly Regex s_ipsecLineKvp =
            new Regex(@"^(?<key>[^\:]+)\:(?<value>.*)",
                      RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Singleline);

        /// <summary>
        /// Uses the "ipsec tunnels" heading as the section start and otherwise follows the GRE id
        /// scan, including ending at the first blank or non-numeric row.
        /// </summary>
        IEnumerable<IpSec.Settings> GetIpSecVpns(IEnumerable<string> showTunnelOutput, Certificate[] allCertificates)
        {
            var sslTunnelIds = showTunnelOutput.SkipWhile(line => !line.StartsWith("ipsec tunnels", StringComparison.OrdinalIgnoreCase))
                                               .Skip(3)
                                               .Select(line => s_ipsecLineStart.Match(line))
                                               .TakeWhile(m => m.Success)
                                               .Select(m => int.Parse(m.Groups["id"].Value));

            foreach (var id in sslTunnelIds) {
                yield return GetIpSecVpn(id, allCertificates);
            }
        }

        /// <summary>
        /// Uses the same enter, show and abort pattern. The three flags are read first because some
        /// keys are read only when a flag holds: DPD timeout and delay only with DPD on,
        /// certificate labels only without PSK, and aggressive mode only for a responder whose
        /// output has that key. With DPD off, the action is "Disabled" and both numbers are 0.
        /// </summary>
        IpSec.Settings GetIpSecVpn(int id, Certificate[] allCertificates)
        {
            RunCommand($"ipsec {id}");
            try {
                var data = RunCommand("show")
                          .Select(line => s_ipsecLineKvp.Match(line))
                          .Where(m => m.Success)
                          .ToDictionary(m => m.Groups["key"].Value.Trim(),
                                        m => m.Groups["value"].Value.Trim(),
                                        StringComparer.OrdinalIgnoreCase);

                var isInitiator = data["Role"].ToLower() == "initiator";
                var useDpd = data["Dead Peer Detection"].ToLower() == "enabled";
                var isPsk = data["Method"].ToLower() == "psk";

                // The remote subnet has any " shared" text removed before CIDR parsing, and a
                // "default gateway" outbound value becomes null.
                return new IpSec.Settings
                {
                    InstanceNumber = int.Parse(data["Tunnel #"]),
                    IsInitiator = isInitiator,
                    IsEnabled = data["Status"].ToLower() == "enabled",
                    Ike = ParseIpSecCryptoSettings(data["IKE"]),
                    IkeLifetime = int.Parse(data["IKE lifetime"]),
                    Esp = ParseIpSecCryptoSettings(data["ESP"]),
                    AggressiveMode = !isInitiator && data.ContainsKey("Aggressive mode") && data["Aggressive mode"].ToLower() == "enabled",
                    LocalId = data["Local ID"],
                    LocalSubnet = new CidrAddress(data["Local subnet"]),
                    PeerId = data["Remote ID"],
                    RemoteSubnet = new CidrAddress(data["Remote subnet"].Replace(" shared", "")),
                    OutboundInterface = data["Outbound"].ToLower() == "default gateway" ? null : data["Outbound"],
                    RemotePeerAddress = data["Remote peer"],
                    PerfectForwardSecret = data["Perfect Forward Secrecy (PFS)"].ToLower() == "enabled",
                    SecurityAssocationLifetime = int.Parse(data["SA lifetime"]),
                    DeadPeerDetection = useDpd ? data["DPD Action"] : "Disabled",
                    DeadPeerDetectionTimeout = useDpd ? int.Parse(data["DPD Timeout"]) : 0,
                    DeadPeerDetectionDelay = useDpd ? int.Parse(data["DPD Delay"]) : 0,
                    IsPsk = isPsk,
                    LocalCertificate = isPsk ? null : allCertificates.FirstOrDefault(c => c.Label == data["Local certificate"]),
                    RemoteCertificate = isPsk ? null : allCertificates.FirstOrDefault(c => c.Label == data["Remote certificate"])
                };
            } finally {
                AbortContext(false);
            }
        }

        /// <summary>
        /// "auto" fills all three parts with "Auto". Otherwise the text is split on '-' in
        /// encryption, authentication, DH-group order, so "aes128-sha1-modp2048" gives those three.
        /// Fewer than three parts throws IndexOutOfRangeException.
        /// </summary>
        IpSec.CryptoSettings ParseIpSecCryptoSettings(string text)
        {
            if (text.ToLower() == "auto") {
                return new IpSec.CryptoSettings {
                    Authentication = "Auto",
                    DiffieHellmanGroup = "Auto",
                    Encryption = "Auto"
                };
            }

            var chunks = text.Split(new[] { '-' });
            return new IpSec.CryptoSettings {
                Authentication = chunks[1],
                DiffieHellmanGroup = chunks[2],
                Encryption = chunks[0]
            };
        }

        /// <summary>
        /// Runs "show" once in /config/tunnel and shares that array among the three tunnel readers.
        /// Each reader enters and leaves per-tunnel subcontexts and relies on returning to the
        /// tunnel context. The ToArray calls inside the callback force every per-tunnel command to
        /// run before ExecuteInContext resets to the root.
        /// </summary>
        Vpn.Settings GetVpn(Certificate[] allCertificates)
        {
            return ExecuteInContext("/config/tunnel", () => {
                var result = RunCommand("show").ToArray();
                return new Vpn.Settings {
                    IpSecVpns = GetIpSecVpns(result, allCertificates).ToArray(),
                    SslVpns = GetSslVpns(result, allCertificates).ToArray(),
                    GreVpns = GetGreVpns(result).ToArray(),
                    WeConnectVpn = GetWeConnectVpn()
                };
            });
        }

        /// <summary>
        /// V2 comes from the typed SNMP configuration command and V3 from parsing the SNMP context
        /// output; the two readers are independent.
        /// </summary>
        Dto.SecurityStatus.Snmp.Settings GetSnmp()
        {
            var settings = new Dto.SecurityStatus.Snmp.Settings {
                V2 = GetSnmpV2(),
                V3 = GetSnmpV3()
            };

            return settings;
        }

        /// <summary>
        /// A null configuration gives null V2 settings. Otherwise the three communities are copied
        /// and the trap hosts are collected through MakeTrapHostArray.
        /// </summary>
        V2Settings GetSnmpV2()
        {
            var config = Exec(new GetSnmpConfiguration());

            if (config == null) {
                return null;
            }

            return new V2Settings {
                TrapCommunity = config.TrapCommunity,
                ReadCommunity = config.ReadOnlyCommunity,
                WriteCommunity = config.ReadWriteCommunity,
                TrapHostAddresses = MakeTrapHostArray(config.TrapHost1, config.TrapHost2, config.TrapHost3)
            };
        }

        /// <summary>
        /// Keeps the order host 1, host 2, host 3 and drops nulls, so with only hosts 1 and 3 set
        /// the result has two elements.
        /// </summary>
        System.Net.IPAddress[] MakeTrapHostArray(System.Net.IPAddress configTrapHost1, System.Net.IPAddress configTrapHost2, System.Net.IPAddress configTrapHost3)
        {
            var hosts = new List<System.Net.IPAddress>();
            if (configTrapHost1 != null) {
                hosts.Add(configTrapHost1);
            }

            if (configTrapHost2 != null) {
                hosts.Add(configTrapHost2);
            }

            if (configTrapHost3 != null) {
                hosts.Add(configTrapHost3);
            }

            return hosts.ToArray();
        }

        V3Settings GetSnmpV3()
        {
            var v3 = new V3Settings {
                Users = GetV3Users().ToArray()
            };

            return v3;
        }

        /// <summary>
        /// Matches one rouser or rwuser line and captures the user name, auth type and password,
        /// crypto type and password, and OID tree; the lazy groups end at the next keyword.
        /// </summary>
        static readonly Regex s_userRegex =
            new Regex(@"^\s*(?<user_type>(rouser|rwuser))\:\s*(?<username>.*?)\sauth\:\s*(?<auth_type>.*?)\sauthpw\:\s(?<auth_pw>.*?)\scrypto:\s(?<crypto_type>.*?)\scryptopw\:(?<crypto_pw>.*?)\soidtree\:\s(?<oid_tree>.*)",
                      RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Singleline);

        /// <summary>
        /// Only rows matching the user pattern become users, and the password captures are not
        /// copied. The text "NONE" is removed from the auth and crypto types, so an unset type
        /// becomes an empty string.
        /// </summary>
        IEnumerable<User> GetV3Users()
        {
            return ExecuteInContext("/config/snmp", () => {
                var userLines = RunCommand("show")
                                .Select(line => s_userRegex.Match(line))
                                .Where(m => m.Success);
                var users = userLines
                           .Select(m => new User {
                                IsReadOnly = m.Groups["user_type"].Value.ToLower() == "rouser",
                                Username   = m.Groups["username"].Value.Trim(),
                                AuthType   = m.Groups["auth_type"].Value.Trim().Replace("NONE", ""),
                                CryptoType = m.Groups["crypto_type"].Value.Trim().Replace("NONE", ""),
                                OidTree    = m.Groups["oid_tree"].Value.Trim()
                            });

                return users;
            });
        }

        /// <summary>
        /// Fetches the remote auth server configuration once and builds the RADIUS and TACACS
        /// settings from it first. The 802.1x reader resolves its method against those RADIUS
        /// servers and groups, and the ports are needed to link MAC filter entries.
        /// </summary>
        Aaa.Settings GetAaa(Port[] ports)
        {
            var remoteServerConfig = Exec(new GetRemoteAuthServersConfiguration(false));
            var radius = MakeRadiusSettings(remoteServerConfig);
            var tacacs = MakeTacacsSettings(remoteServerConfig);

            var settings = new Aaa.Settings {
                LoginMethod = GetLoginMethod(),
                Ieee8021xSettings = GetIeee8021XSettings(radius),
                MacFilterLists = GetMacFilterList(ports),
                LocalUserDatabases = GetLocalUserDatabase(),
                TacacsSettings = tacacs,
                RadiusSettings = radius
            };

            return settings;
        }

        /// <summary>
        /// A MAC filter list header row: a numeric id, an enabled or disabled state, then a fixed
        /// 19-character description column.
        /// </summary>
        static readonly Regex s_rxMacFilterHeader =
            new Regex(@"^(?<id>[0-9]+)\s+(?<enabled>(disabled|enabled))\s+(?<desc>.{19})",
                      RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Singleline);

        /// <summary>
        /// The header rows are turned into an array before any entry query, because each entry
        /// query changes context. Entries are then read one list at a time while still inside
        /// /config/aaa.
        /// </summary>
        MacFilter.List[] GetMacFilterList(Port[] ports)
        {
            return ExecuteInContext("/config/aaa", () => {
                var header = RunCommand("show mac-auth").Select(o => s_rxMacFilterHeader.Match(o)).Where(m => m.Success);

                var dtos = header.Select(m => new MacFilter.List {
                    Id = int.Parse(m.Groups["id"].Value.Trim()),
                    Description = m.Groups["desc"].Value.Trim()
                }).ToArray();

                foreach (var list in dtos) {
                    list.Entries = GetMacFilterListEntries(list.Id, ports);
                }

                return dtos;
            });

        }

        /// <summary>
        /// An entry row: a fixed 19-character description, one whitespace, the wildcard token, then
        /// optional port text.
        /// </summary>
        static readonly Regex s_rxMacWildcardLine =
            new Regex(@"^(?<desc>.{19})\s(?<wc>[^\s]+)\s+(?<port>.*)",
                      RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Singleline);

        /// <summary>
        /// Enters "mac-auth &lt;id&gt;", reads the rows after the first "======" separator, and
        /// leaves with AbortContext(false) in finally.
        /// </summary>
        MacFilter.MacEntry[] GetMacFilterListEntries(int id, Port[] ports)
        {
            RunCommand($"mac-auth {id}");

            var contents = RunCommand("show").SkipWhile(o => !o.StartsWith("======")).Skip(1);

            try {
                return contents.Select(o => s_rxMacWildcardLine.Match(o))
                               .Where(m => m.Success)
                               .Select(m => {
                                    string portText = m.Groups["port"].Value.Trim();
                                    // Empty port text gives a null Port. Otherwise the text is
                                    // parsed as an Ethernet port name for the current OsVersion,
                                    // and exactly one known port must have that name, or Single
                                    // throws.
                                    Port port = portText.Length == 0 ? null : ports.Single(p => Equals(p.Name, PortNameParser.ParseSingleTaldeVikPort(portText, PortType.Ethernet, OsVersion)));
                                    return new MacEntry {
                                        MacWildcard = new MacAddressWildcard(m.Groups["wc"].Value.Trim()),
                                        Description = m.Groups["desc"].Value.Trim(),
                                        Port        = port
                                    };
                                })
                               .ToArray();
            } finally {
                AbortContext(false);
            }
        }

        /// <summary>
        /// A local-db header row: a numeric id, a 7-character column, then a 17-character
        /// description column followed by whitespace; only the id is used.
        /// </summary>
        static readonly Regex s_rxLocalDatabase =
            new Regex(@"^(?<id>[0-9]+)\s.{7}\s(?<desc>.{17})\s",
                      RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Singleline);

        /// <summary>
        /// Lists the local user databases in /config/aaa and fetches each one's users by id,
        /// keeping listing order.
        /// </summary>
        LocalUser.Database[] GetLocalUserDatabase()
        {
            return ExecuteInContext("/config/aaa", () => {
                var header = RunCommand("show local-db")
                            .Select(l => s_rxLocalDatabase.Match(l))
                            .Where(m => m.Success)
                            .ToArray();

                var dbs = new List<LocalUser.Database>();
                foreach (var db in header) {
                    var id = int.Parse(db.Groups["id"].Value.Trim());
                    dbs.Add(new LocalUser.Database {
                        Id    = id,
                        Users = GetLocalDatabaseUsers(id)
                    });
                }

                return dbs.ToArray();
            });
        }

        /// <summary>
        /// A user row: an 11-character user name column, one whitespace, then a non-empty password
        /// column.
        /// </summary>
        static readonly Regex s_usernameAndPassword =
            new Regex(@"^(?<username>.{11})\s(?<password>.+)",
                      RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Singleline);

        /// <summary>
        /// Enters "local-db &lt;id&gt;" and finds the first line that contains both "Username" and
        /// "Password". User rows are read from two lines after that header, skipping the header and
        /// the line that follows it; a header at index 3 means rows start at index 5. Without such
        /// a header the database gets no users. Only the names are kept, trimmed of column padding.
        /// </summary>
        LocalUser.User[] GetLocalDatabaseUsers(int id)
        {
            RunCommand($"local-db {id}");
            try {
                var content = RunCommand("show").ToArray();
                var passwordHeader = content.FirstIndexOrDefault(o => o.Contains("Username") && o.Contains("Password"));

                var users = new List<LocalUser.User>();
                if (passwordHeader != null) {
                    var splitPoint = passwordHeader.Value + 2;
                    users.AddRange(content.Skip(splitPoint)
                                          .Select(o => s_usernameAndPassword.Match(o))
                                          .Where(m => m.Success)
                                          .Select(m => new LocalUser.User {
                                               Username = m.Groups["username"].Value.Trim()
                                           }));
                }

                return users.ToArray();
            } finally {
                AbortContext(true);
            }
        }

        /// <summary>
        /// Returns null when the configuration holds no RADIUS servers and no RADIUS groups.
        /// Servers are converted first so each group can point at the same Server objects by id. A
        /// group member id with no converted server makes Single throw.
        /// </summary>
        Radius.Settings MakeRadiusSettings(Dto.RemoteAuthServer.Configuration config)
        {
            if (!config.Servers.OfType<Dto.RemoteAuthServer.RadiusServer>().Any()
             && !config.ServerGroups.OfType<Dto.RemoteAuthServer.RadiusServerGroup>().Any()) {
                return null;
            }

            var servers = config.Servers.OfType<Dto.RemoteAuthServer.RadiusServer>().Select(MakeDto).ToArray();

            var settings = new Radius.Settings {
                Servers = servers,
                ServerGroups = config.ServerGroups.OfType<Dto.RemoteAuthServer.RadiusServerGroup>().Select(g => MakeDto(servers, g)).ToArray()
            };

            return settings;
        }

        /// <summary>
        /// Copies the id, port and address of one RADIUS server, casting the id to int.
        /// </summary>
        Radius.Server MakeDto(Dto.RemoteAuthServer.RadiusServer server)
        {
            return new Radius.Server {
                Id = (int) server.Id,
                Port = server.Port,
                Address = server.Address
            };
        }

        /// <summary>
        /// Replaces each member reference with the converted server that has the same id, so groups
        /// share instances with the Servers array.
        /// </summary>
        Radius.ServerGroup MakeDto(IEnumerable<Radius.Server> servers, Dto.RemoteAuthServer.RadiusServerGroup serverGroup)
        {
            return new Radius.ServerGroup {
                Id = (int) serverGroup.Id,
                Description = serverGroup.Description,
                Servers = serverGroup.Servers
                                           .Select(s => servers.Single(srv => srv.Id == s.Id)).ToArray()
            };
        }

        /// <summary>
        /// Applies the RADIUS builder's rules to TACACS+ servers and groups: null when neither kind
        /// is present, and servers are converted before groups resolve their members by id.
        /// </summary>
        Tacacs.Settings MakeTacacsSettings(Dto.RemoteAuthServer.Configuration config)
        {
            if (!config.Servers.OfType<Dto.RemoteAuthServer.TacacsServer>().Any()
                && !config.ServerGroups.OfType<Dto.RemoteAuthServer.TacacsServerGroup>().Any()) {
                return null;
            }

            var servers = config.Servers.OfType<Dto.RemoteAuthServer.TacacsServer>().Select(MakeDto).ToArray();

            var settings = new Tacacs.Settings {
                Servers = servers,
                ServerGroups = config.ServerGroups.OfType<Dto.RemoteAuthServer.TacacsServerGroup>().Select(g => MakeDto(servers, g)).ToArray()
            };

            return settings;
        }

        Tacacs.Server MakeDto(Dto.RemoteAuthServer.TacacsServer server)
        {
            return new Tacacs.Server {
                Id = (int) server.Id,
                Port = server.Port,
                Address = server.Address
            };
        }

        /// <summary>
        /// Group members must each match exactly one converted TACACS server by id, or Single
        /// throws.
        /// </summary>
        Tacacs.ServerGroup MakeDto(IEnumerable<Tacacs.Server> servers, Dto.RemoteAuthServer.TacacsServerGroup serverGroup)
        {
            return new Tacacs.ServerGroup {
                Id = (int) serverGroup.Id,
                Description = serverGroup.Description,
                Servers = serverGroup.Servers.Select(s => servers.Single(srv => srv.Id == s.Id)).ToArray()
            };
        }

        /// <summary>
        /// Takes the text after the first colon, up to the last whitespace before a run of digits,
        /// as the type, and those digits as the id. For "Method : group 2" this gives the type
        /// "group" and the id "2" after trimming.
        /// </summary>
        static readonly Regex s_rxLoginMethod =
            new Regex(@"[^\:]+\s*\:(?<type>.+)\s+(?<id>[0-9]+)",
                      RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Singleline);

        /// <summary>
        /// Uses the first matching line of the login context output, and with no match the login
        /// method is null. The captured id is stored as Name.
        /// </summary>
        LoginMethod GetLoginMethod()
        {
            return ExecuteInContext("/config/aaa/login", () => {
                var result = RunCommand("show");
                var lm = result.Select(l => s_rxLoginMethod.Match(l))
                               .FirstOrDefault(m => m.Success);

                if (lm != null) {
                    return new LoginMethod {
                        Type = lm.Groups["type"].Value.Trim(),
                        Name = lm.Groups["id"].Value.Trim()
                    };
                }

                return null;
            });
        }

        /// <summary>
        /// Reads an 802.1x row: an id, a state word, a 19-character description, then the method
        /// text.
        /// </summary>
        static readonly Regex s_rxRemoteServerIdAndType =
            new Regex(@"^(?<id>[0-9]+)\s+(?<enabled>[a-z]+)\s+(?<desc>.{19})\s+(?<method>.*)",
                      RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Singleline);

        /// <summary>
        /// The method text names either a server or a group, followed by its numeric id.
        /// </summary>
        static readonly Regex s_rxMethod =
            new Regex(@"^(?<type>(server|group))\s+(?<id>[0-9]+)",
                      RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Singleline);

        /// <summary>
        /// Output of one line or less means 802.1x is not supported and gives null. Otherwise
        /// exactly one row must match, or Single throws. A "disabled" method leaves both references
        /// null. "server N" resolves N among the RADIUS servers, any other matched type resolves it
        /// among the RADIUS groups, and each lookup requires exactly one match.
        /// </summary>
        Ieee8021x.Settings GetIeee8021XSettings(Radius.Settings radiusSettings)
        {
            return ExecuteInContext("/config/aaa", () => {
                var dot1xSupported = RunCommand("show dot1x-auth").ToArray();
                if (dot1xSupported.Length <= 1) {
                    // Not supported
                    return null;
                }

                var ieee8021xSettings = dot1xSupported.Select(o => s_rxRemoteServerIdAndType.Match(o)).Single(o => o.Success);
                Radius.Server server = null;
                Radius.ServerGroup group = null;

                var methodStr = ieee8021xSettings.Groups["method"].Value.Trim();
                if (methodStr.ToLower() != "disabled") {
                    var methodMatch = s_rxMethod.Match(methodStr);
                    var id = int.Parse(methodMatch.Groups["id"].Value);
                    if (methodMatch.Groups["type"].Value.ToLower() == "server") {
                        server = radiusSettings.Servers.Single(s => s.Id == id);
                    } else {
                        group = radiusSettings.ServerGroups.Single(s => s.Id == id);
                    }
                }

                return new Dto.SecurityStatus.Aaa.Ieee8021x.Settings {
                    Id = int.Parse(ieee8021xSettings.Groups["id"].Value),
                    Description = ieee8021xSettings.Groups["desc"].Value.Trim(),
                    ServerGroupMethod = group,
                    ServerMethod = server
                };
            });
        }

        /// <summary>
        /// Reads in dependency order. Ports come before AAA and VLANs, and AAA comes before VLANs
        /// because VLANs link to its MAC filter lists and 802.1x settings. Certificates come before
        /// the VPN and web certificate readers, which look certificates up by label.
        /// </summary>
        public override DeviceData Execute()
        {
            var ports = GetPorts();
            var aaa = GetAaa(ports);
            var installedCerts = GetCertificates();

            // Router settings receive only the port names that are single-port names; OfType drops
            // every other kind.
            var dto = new DeviceData {
                Address = Session.HostAddress,
                Aaa = aaa,
                Snmp = GetSnmp(),
                Vpn = GetVpn(installedCerts),
                Firewall = GetFirewall(),
                Vlans = GetVlans(ports, aaa),
                Ports = ports,
                InstalledCertificates = installedCerts,
                WebCertificate = GetWebCertificate(installedCerts),
                PppoeSettings = GetPppoeSettings(),
                ModemSettings = GetModemSettings(),
                RouterSettings = GetRouterSettings(new HashSet<SingleTaldeVikPortName>(ports.Select(p => p.Name).OfType<SingleTaldeVikPortName>()))
            };

            return dto;
        }
    }
}
