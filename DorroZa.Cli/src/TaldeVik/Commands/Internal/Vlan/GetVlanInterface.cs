/*
 * Reads one interface's settings into a TaldeVik5XInterface or a TaldeVik4XInterface, chosen by
 * whether OsVersion.Fullfills Version5. Execute enters the interface's config context, runs 'show'
 * there and backs out one level. It then parses the lines, and a finally block aborts contexts
 * until the session is at '/'. The 5.x path reads each setting with LINQ and then asks five listen
 * commands which interfaces each service serves. The 4.x path walks the lines once, and each
 * Possibly* helper sets the field its pattern recognises, including services from the Management
 * line.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using DorroZa.Cli.Commands.Exceptions;
using DorroZa.Cli.TaldeVik.Commands.Dto;
using DorroZa.Cli.TaldeVik.Commands.Dto.Vlan;
using DorroZa.Common;
using Interface = DorroZa.Cli.TaldeVik.Commands.Dto.Vlan.Interface;

namespace DorroZa.Cli.TaldeVik.Commands.Internal.Vlan
{
    public class GetVlanInterface : Command<Interface>
    {
        /// <summary>
        /// Used in the context commands and, on 5.x, as the token searched for in each service's
        /// listen list; it is never null after construction.
        /// </summary>
        private readonly string m_interfaceName;
        private static readonly Regex s_rxStaticAddress = new Regex(@"^\s*inet static", RegexOptions.IgnoreCase |
                                                                                        RegexOptions.Compiled |
                                                                                        RegexOptions.Singleline);
        private static readonly Regex s_rxCidrAddress = new Regex(@"^\s*(?<addr>\d{1,3}\.\d{1,3}\.\d{1,3}\.\d{1,3}\/\d+)", RegexOptions.IgnoreCase |
                                                                                                                          RegexOptions.Compiled |
                                                                                                                          RegexOptions.Singleline);
        private static readonly Regex s_rxLinkLocal = new Regex(@"^\s*inet link-local", RegexOptions.IgnoreCase |
                                                                                        RegexOptions.Compiled |
                                                                                        RegexOptions.Singleline);
        private static readonly Regex s_rxDhcp = new Regex(@"^\s*inet dhcp", RegexOptions.IgnoreCase |
                                                                                        RegexOptions.Compiled |
                                                                                        RegexOptions.Singleline);

        private static readonly Regex s_rxAdminMode = new Regex(@"^Admin mode\s*\:\s*(?<mode>up|down)\s*.*$", RegexOptions.IgnoreCase |
                                                                                                                            RegexOptions.Compiled |
                                                                                                                            RegexOptions.Singleline);
        private static readonly Regex s_rxPrimaryAddress = new Regex(@"^IPv4 Address\s*\:\s*(?<addr>(DISABLED|DHCP|[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\/[0-9]{1,2})).*$", RegexOptions.IgnoreCase |
                                                                                                     RegexOptions.Compiled |
                                                                                                     RegexOptions.Singleline);
        /// <summary>
        /// A secondary address is recognised only by leading whitespace followed by a CIDR address,
        /// with no label.
        /// </summary>
        private static readonly Regex s_rxSecondaryAddress = new Regex(@"^\s+(?<addr>[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\/[0-9]{1,2}).*$", RegexOptions.IgnoreCase |
                                                                                                                        RegexOptions.Compiled |
                                                                                                                        RegexOptions.Singleline);
        private static readonly Regex s_rxDistance = new Regex(@"^Distance\s*\:\s*(?<dist>[0-9]{1,3}).*$", RegexOptions.IgnoreCase |
                                                                                                           RegexOptions.Compiled |
                                                                                                           RegexOptions.Singleline);
        private static readonly Regex s_rxManagement = new Regex(@"^Management\s*\:\s*(?<manlist>.*)$", RegexOptions.IgnoreCase |
                                                                                                        RegexOptions.Compiled |
                                                                                                        RegexOptions.Singleline);

        /// <summary>
        /// Unlike the other patterns this one is case-sensitive: lowercase letters followed by
        /// optional digits, so 'vlan12' matches but 'Vlan12' and 'eth0/1' do not.
        /// </summary>
        private static readonly Regex s_rxInterfaceName = new Regex(@"^([a-z]+[0-9]*)$", RegexOptions.Compiled |
                                                                                         RegexOptions.Singleline);


        public GetVlanInterface(string interfaceName)
        {
            if (interfaceName == null)
            {
                throw new ArgumentNullException(nameof(interfaceName));
            }

            m_interfaceName = interfaceName;
        }

        public override Interface Execute()
        {
            var confIfaceContext = $"/config/iface-{m_interfaceName}";
            // GoToContext runs before the try, so the cleanup loop in finally applies only once it
            // has returned.
            GoToContext($"config if {m_interfaceName}", confIfaceContext);

            try
            {
                var lines = Exec("show", confIfaceContext, confIfaceContext);
                // One abort happens before parsing, so on 5.x the listen commands in GetServices
                // run after it and before the finally loop finishes the climb to '/'.
                AbortContext();

                return OsVersion.Fullfills(Common.Version.Version5)
                    ? Parse5XOutput(lines)
                    : Parse4XOutput(lines);
            }
            finally
            {
                // Aborts one context at a time until the path is '/', whether parsing succeeded or
                // threw.
                while(Session.CurrentContext.Path != "/")
                    AbortContext();
            }
        }

        private Interface Parse5XOutput(IEnumerable<string> linesEnum)
        {
            // The lines are materialised because the initializer below enumerates them five times.
            var lines = linesEnum.ToArray();
            var @interface = new TaldeVik5XInterface
            {
                Distance = lines
                    .Where(l => s_rxDistance.IsMatch(l))
                    .Select(l => byte.Parse(s_rxDistance.Match(l).Groups["dist"].Value))
                    .SingleOrDefault(),
                IsEnabled = lines
                    .Where(l => s_rxAdminMode.IsMatch(l))
                    .Select(l => s_rxAdminMode.Match(l).Groups["mode"].Value.Equals("up", StringComparison.OrdinalIgnoreCase))
                    .SingleOrDefault(),
                IsLinkLocalAddressEnabled = lines
                    .Where(l => s_rxLinkLocal.IsMatch(l))
                    .Select(l => true)
                    .SingleOrDefault(),
                IsDhcpEnabled = lines
                    .Where(l => s_rxDhcp.IsMatch(l))
                    .Select(l => true)
                    .SingleOrDefault(),
                Addresses = lines
                    .SkipWhile(l => !s_rxStaticAddress.IsMatch(l))
                    .Skip(1)
                    .TakeWhile(l => s_rxCidrAddress.IsMatch(l))
                    .Select(l => new CidrAddress(s_rxCidrAddress.Match(l).Groups["addr"].Value))
                    .ToArray()
            };

            // On this path the service flags come from separate listen commands, not from the
            // 'show' lines.
            GetServices(@interface);

            return @interface;
        }

        private Interface Parse4XOutput(IEnumerable<string> lines)
        {
            // Every line is offered to every helper, so a field seen on several lines keeps the
            // value from the last one. Fields whose line never appears keep the object's initial
            // values.
            var @interface = new TaldeVik4XInterface();

            foreach (var line in lines)
            {
                // Checked once per line so that a long output can be cancelled between lines.
                CheckCancellation();

                PossiblyGetEnabled(@interface, line);
                PossiblyGetPrimaryAddress(@interface, line);
                PossiblyGetSecondaryAddress(@interface, line);
                PossiblyGetDistance(@interface, line);
                PossiblyGetServices(@interface, line);
            }

            return @interface;
        }

        private void PossiblyGetEnabled(Interface @interface, string line)
        {
            var match = s_rxAdminMode.Match(line);
            if (!match.Success)
                return;

            // The pattern already limits mode to up or down in any case, so anything other than
            // 'up' means disabled.
            @interface.IsEnabled = match.Groups["mode"].Value.Equals("up", StringComparison.OrdinalIgnoreCase);
        }

        private void PossiblyGetPrimaryAddress(TaldeVik4XInterface @interface, string line)
        {
            var match = s_rxPrimaryAddress.Match(line);
            if (!match.Success)
                return;

            var addrValue = match.Groups["addr"].Value;

            // Lowercased because the pattern matches case-insensitively; e.g. 'IPv4 Address :
            // Dhcp' gives IsIpAddressEnabled true and PrimaryAddress null. DISABLED leaves
            // PrimaryAddress as it was.
            switch (addrValue.ToLower())
            {
                case "disabled":
                    @interface.IsIpAddressEnabled = false;
                    break;
                case "dhcp":
                    @interface.IsIpAddressEnabled = true;
                    @interface.PrimaryAddress = null;
                    break;
                default:
                    @interface.IsIpAddressEnabled = true;
                    @interface.PrimaryAddress = new CidrAddress(addrValue);
                    break;
            }
        }

        private void PossiblyGetSecondaryAddress(TaldeVik4XInterface @interface, string line)
        {
            var match = s_rxSecondaryAddress.Match(line);
            if (!match.Success)
                return;

            // Overwritten on every matching line, so only the last secondary address is kept.
            @interface.SecondaryAddress = new CidrAddress(match.Groups["addr"].Value);
        }

        private void PossiblyGetDistance(Interface @interface, string line)
        {
            var match = s_rxDistance.Match(line);
            if (!match.Success)
                return;

            // Up to three digits are captured, so a value from 256 to 999 makes byte.Parse throw
            // OverflowException.
            @interface.Distance = byte.Parse(match.Groups["dist"].Value);
        }

        private void PossiblyGetServices(TaldeVik4XInterface @interface, string line)
        {
            var match = s_rxManagement.Match(line);
            if (!match.Success)
                return;

            var serviceListValue = match.Groups["manlist"].Value;
            // Each flag needs a whole-token, case-insensitive match. For example, 'Management :
            // ssh https' sets ssh and https but leaves http false. Repeated spaces only add empty
            // tokens, which match nothing.
            var serviceList = serviceListValue.Split(' ');
            @interface.IsSshEnabled = serviceList.Any(service => service.Equals("ssh", StringComparison.OrdinalIgnoreCase));
            @interface.IsHttpEnabled = serviceList.Any(service => service.Equals("http", StringComparison.OrdinalIgnoreCase));
            @interface.IsHttpsEnabled = serviceList.Any(service => service.Equals("https", StringComparison.OrdinalIgnoreCase));
            @interface.IsIpConfigEnabled = serviceList.Any(service => service.Equals("ipconfig", StringComparison.OrdinalIgnoreCase));
            @interface.IsSnmpEnabled = serviceList.Any(service => service.Equals("snmp", StringComparison.OrdinalIgnoreCase));
            @interface.IsTelnetEnabled = serviceList.Any(service => service.Equals("telnet", StringComparison.OrdinalIgnoreCase));
        }

        private bool IsInterfaceList(string list)
        {
            // The 'all interfaces' line counts as a list. Otherwise every space-separated token
            // must look like an interface name, so a blank line, a line with double spaces or a
            // heading with capitals or punctuation is rejected.
            if (list.ToLower() == "all interfaces")
            {
                return true;
            }

            return list
                .Trim()
                .Split(' ')
                .Select(l => l.Trim())
                .All(c => s_rxInterfaceName.IsMatch(c));
        }

        private void GetServices(TaldeVik5XInterface @interface)
        {
            // Each listen output is filtered to the one line that looks like an interface list.
            // More than one such line makes SingleOrDefault throw. No such line leaves an empty
            // string, which yields false for any non-empty interface name. These commands are
            // called without context arguments, and IsIpConfigEnabled is not set on this path.
            var lines = Exec("show ssh listen");

            @interface.IsSshEnabled = IsServiceEnabled(lines.Where(IsInterfaceList).SingleOrDefault() ?? "");

            lines = Exec("show web listen");
            @interface.IsHttpEnabled = IsServiceEnabled(lines.Where(IsInterfaceList).SingleOrDefault() ?? "");

            lines = Exec("show web ssl-listen");
            @interface.IsHttpsEnabled = IsServiceEnabled(lines.Where(IsInterfaceList).SingleOrDefault() ?? "");

            lines = Exec("show telnet listen");
            @interface.IsTelnetEnabled = IsServiceEnabled(lines.Where(IsInterfaceList).SingleOrDefault() ?? "");

            lines = Exec("show snmp listen");
            @interface.IsSnmpEnabled = IsServiceEnabled(lines.Where(IsInterfaceList).SingleOrDefault() ?? "");
        }

        private bool IsServiceEnabled(string list)
        {
            // Compared ignoring case, with whole tokens only. For example, with m_interfaceName
            // 'vlan2', the list 'vlan1 VLAN2' gives true and 'vlan20' gives false.
            if (string.Equals(list, "All interfaces", StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }

            return list
                .Trim()
                .Split(' ')
                .Select(l => l.Trim())
                .Any(n => string.Equals(n, m_interfaceName, StringComparison.OrdinalIgnoreCase));
        }
    }
}
