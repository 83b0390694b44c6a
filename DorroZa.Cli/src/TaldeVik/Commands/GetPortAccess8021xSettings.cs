/*
 * Reads the switch's current 802.1X port-access setup over a CLI session and returns it as a
 * Settings object. Execute starts at the root context and enters /config/aaa to load the remote
 * auth server configuration. It flags the server or group that the first dot1x-auth instance uses
 * as its method, then steps back to root before reading the VLAN configurations. Only RADIUS
 * servers and groups are kept in the result. The finally block aborts contexts until the path is
 * "/", so the session is brought back to root even when a step throws.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using DorroZa.Cli.TaldeVik.Commands.Dto;
using DorroZa.Cli.TaldeVik.Commands.Dto.PortAccess8021x;
using DorroZa.Cli.TaldeVik.Commands.Dto.RemoteAuthServer;

namespace DorroZa.Cli.TaldeVik.Commands
{
    using Configuration = DorroZa.Cli.TaldeVik.Commands.Dto.RemoteAuthServer.Configuration;
    public class GetPortAccess8021xSettings : Command<Settings>
    {
        /// <summary>
        /// Picks the numeric id at the start of an instance row, e.g. "1   ..." gives id 1.
        /// </summary>
        private static readonly Regex s_startsWithId =
            new Regex("^(?<id>[0-9]+)\\s+",
                RegexOptions.Compiled | RegexOptions.Singleline);

        /// <summary>
        /// Requires at least one whitespace character right after the colon, so "Enabled :Enabled"
        /// would not match.
        /// </summary>
        private static readonly Regex s_instanceEnabled =
            new Regex("^enabled\\s*:\\s(?<value>[^\\r\\n]+)",
                RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Singleline);

        /// <summary>
        /// Matches "Method(s) : group 3" or "Method(s) : server 2"; only one of the two named
        /// groups can succeed.
        /// </summary>
        private static readonly Regex s_method =
            new Regex("^method\\(s\\)\\s*\\:\\s*((group\\s+(?<group>[0-9]+))|(server\\s+(?<server>[0-9]+)))",
                RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Singleline);

        public override Settings Execute()
        {
            ContextMustBe("/");
            try
            {
                GoToContext("/config/aaa");
                var remoteAuthServerConfiguration = Exec(new GetRemoteAuthServersConfiguration(assumeAaaContextOnEntry: true));
                UpdateUseForAuthentication(remoteAuthServerConfiguration);
                // Two aborts step from /config/aaa to /config and then to /, each checked, so
                // GetVlanSettings runs at root.
                AbortContext(ignoreEndContext: false);
                ContextMustBe("/config");
                AbortContext(ignoreEndContext: false);
                ContextMustBe("/");

                return new Settings()
                {
                    RadiusSettings = FilterOutNonRadiusSettings(remoteAuthServerConfiguration),
                    VlanSettings = GetVlanSettings()
                };
            }
            finally
            {
                while (Session.CurrentContext.Path != "/")
                    AbortContext(ignoreEndContext: false);
            }
        }

        private Configuration FilterOutNonRadiusSettings(Configuration config)
        {
            // Compares exact types rather than using "is", so subclasses are dropped too; the
            // lists are reassigned on the passed object, which is mutated and returned.
            config.ServerGroups = config.ServerGroups.Where(sg => sg.GetType() == typeof(RadiusServerGroup)).ToList();
            config.Servers = config.Servers.Where(s => s.GetType() == typeof(RadiusServer)).ToList();
            return config;
        }

        private void UpdateUseForAuthentication(Configuration remoteAuthServerConfiguration)
        {
            uint? method;
            ContextMustBe("/config/aaa");
            // Drops the header up to and including the first line starting with "===="; what
            // remains are the instance rows.
            var temp = Exec(commandLine: "show dot1x-auth").SkipWhile(line =>
                !line.StartsWith("====")).Skip(1).ToArray();
            // With no rows, or a first row without an id, nothing is flagged and every
            // UseForAuthentication stays as loaded.
            if (temp.Length == 0)
                return;
            var match = s_startsWithId.Match(temp[0]);
            if (!match.Success)
                return;
            // Only the first listed instance is examined; any further rows are ignored.
            var instanceId = uint.Parse(match.Groups["id"].Value);

            var enabled = false;
            bool? isGroup = null;
            method = null;

            foreach (var line in Exec($"show dot1x-auth {instanceId}"))
            {
                match = s_instanceEnabled.Match(line);
                if (match.Success)
                {
                    // "Enabled : Enabled" yields true; any other value, such as "Disabled", yields
                    // false.
                    enabled = string.Equals(match.Groups["value"].Value.Trim(), "enabled",
                        StringComparison.OrdinalIgnoreCase);
                    continue;
                }

                match = s_method.Match(line);
                if (match.Success)
                {
                    // If several method lines appear, the last one wins.
                    method = match.Groups["group"].Success
                        ? uint.Parse(match.Groups["group"].Value)
                        : uint.Parse(match.Groups["server"].Value);
                    isGroup = match.Groups["group"].Success;
                }
            }

            // A server is flagged only when a method line was found and the instance is enabled.
            if (!isGroup.HasValue || !enabled)
                return;

            if (isGroup.Value)
            {
                // method has a value whenever isGroup does, since both are set in the same branch.
                var sg = remoteAuthServerConfiguration.ServerGroups.FirstOrDefault(s => s.Id == method.Value);
                if (sg != null)
                    sg.UseForAuthentication = true;
            }
            else
            {
                var s = remoteAuthServerConfiguration.Servers.FirstOrDefault(sg => sg.Id == method.Value);
                if (s != null)
                    s.UseForAuthentication = true;
            }
        }

        private IDictionary<uint, VlanSettings> GetVlanSettings()
        {
            var deviceConfiguration = Exec(new GetVlanConfigurations());
            CheckCancellation();
            // ToDictionary throws if two configurations share a Vid. Every VLAN lists every device
            // port, matched by LldpPortId: excluded if in its exclusion list, available if an
            // untagged member.
            return deviceConfiguration.Configurations
                .ToDictionary(c => c.Vid,
                    c => new VlanSettings()
                    {
                        Is8021xEnabled = c.Dot8021xInstance.HasValue,
                        ExclusionPorts = deviceConfiguration.AllPorts.Select(p => new DorroZa.Cli.TaldeVik.Commands.Dto.PortAccess8021x.Port()
                        {
                            PortName = p.Name,
                            IsExcluded = c.Dot8021xExclusionPorts.Any(ep => Equals(ep.LldpPortId, p.LldpPortId)),
                            IsAvailable = c.UntaggedPorts.Any(tp => Equals(tp.LldpPortId, p.LldpPortId))
                        }).ToList()
                    });
        }
    }
}
