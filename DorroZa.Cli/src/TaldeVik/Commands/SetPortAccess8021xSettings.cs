/*
 * Writes 802.1X port-access settings to the switch and saves them to the startup configuration.
 * Execute reads the VLAN configurations and removes existing dot1x-auth settings from every VLAN
 * and from aaa. It then rebuilds them: RADIUS servers and groups merged with the device's TACACS
 * entries, one dot1x-auth instance pointing at the chosen method, and per-VLAN bindings with
 * excluded ports. Cancellation is checked between phases, and running config is copied to startup
 * only after every phase succeeds. The finally block aborts contexts until the session is back at
 * root.
 */
using System;
using System.Linq;
using DorroZa.Cli.TaldeVik.Commands.Dto;
using DorroZa.Cli.TaldeVik.Commands.Dto.PortAccess8021x;
using DorroZa.Cli.TaldeVik.Commands.Dto.RemoteAuthServer;
using DeviceConfiguration = DorroZa.Cli.TaldeVik.Commands.Dto.Vlan.DeviceConfiguration;
using VlanConfiguration = DorroZa.Cli.TaldeVik.Commands.Dto.Vlan.Configuration;
using static System.String;

namespace DorroZa.Cli.TaldeVik.Commands
{
    using Configuration = DorroZa.Cli.TaldeVik.Commands.Dto.RemoteAuthServer.Configuration;
    public class SetPortAccess8021xSettings : Command
    {
        /// <summary>
        /// The single instance id that is created and bound to VLANs.
        /// </summary>
        const int Id8021XInstance = 1;

        public Settings Settings { get; }
        public SetPortAccess8021xSettings(Settings settings)
        {
            if (settings == null) throw new ArgumentNullException(nameof(settings));
            Settings = settings;
        }

        public override void Execute()
        {
            try
            {
                var vlanConfig = Exec(new GetVlanConfigurations());
                CheckCancellation();
                // Clearing first matters because ApplyVlanSettings only touches enabled VLANs;
                // without it, a VLAN disabled in Settings would keep its earlier binding.
                ClearAllSettings(vlanConfig);
                CheckCancellation();
                ApplySettings(vlanConfig);
                CheckCancellation();
                ContextMustBe("/");
                // Reached only if nothing above threw; a cancellation mid-way leaves the running
                // config changed but not copied to startup.
                Exec(new CopyRunningToStart());
            }
            finally
            {
                while (Session.CurrentContext.Path != "/")
                    AbortContext(false);
                ContextMustBe("/");
            }
        }

        private void ClearAllSettings(DeviceConfiguration vlanConfig)
        {
            GoToContext("/config");
            foreach (var vlan in vlanConfig.Configurations)
                ClearVlan8021XSettings(vlan);
            // VLAN bindings are removed first, then the instance itself is removed inside aaa.
            Exec(commandLine: "aaa", endContext: "/config/aaa");
            Exec(commandLine: "no dot1x-auth");
            EndContext();
            ContextMustBe("/config");
            EndContext();
            ContextMustBe("/");
        }

        private void ClearVlan8021XSettings(VlanConfiguration vlan)
        {
            // Enters the VLAN context and expects the path /config/vlan-<vid>, e.g.
            // /config/vlan-10 for VLAN 10.
            GoToContext($"vlan {vlan.Vid}", $"/config/vlan-{vlan.Vid}");
            Exec(commandLine: "no dot1x-auth");
            Exec(commandLine: "no except-auth");
            EndContext();
            ContextMustBe("/config");
        }

        private void ApplySettings(DeviceConfiguration vlanConfig)
        {
            // VLANs are bound only when an instance was created; otherwise they stay unbound after
            // the clear.
            GoToContext("/config/aaa");
            var appliedRemoteAuthServerSettings = ApplyRemoteAuthServerSettings();
            var applied = ApplyInstanceSettings(appliedRemoteAuthServerSettings);
            if (applied)
            {
                EndContext();
                ContextMustBe("/config");
                ApplyVlanSettings(vlanConfig);
            }
            else
            {
                EndContext();
                ContextMustBe("/config");
            }
            EndContext();
            ContextMustBe("/");
        }

        private Configuration ApplyRemoteAuthServerSettings()
        {
            // The returned merged configuration carries the newly assigned ids, which
            // ApplyInstanceSettings uses for its method line.
            var current = Exec(new GetRemoteAuthServersConfiguration(assumeAaaContextOnEntry: true));
            var merged = MergeRadiusWithExistingTacacsSettings(current, Settings.RadiusSettings);
            Exec(new SetRemoteAuthServersConfiguration(configuration: merged, assumeAaaContextOnEntry: true));
            return merged;
        }

        private Configuration MergeRadiusWithExistingTacacsSettings(Configuration current, Configuration radiusSettings)
        {
            // TACACS entries keep their ids; RADIUS entries on the device are dropped and replaced
            // by clones of Settings.RadiusSettings.
            var config = new Configuration()
            {
                Servers = current.Servers.OfType<TacacsServer>().Cast<Server>().ToList(),
                ServerGroups = current.ServerGroups.OfType<TacacsServerGroup>().Cast<ServerGroup>().ToList()
            };

            // Maps each caller-side server id to its clone so group membership can be rewired to
            // new ids. Duplicate caller ids make Add throw, and a group member absent from
            // radiusSettings.Servers makes the lookup throw.
            var newServersByOldServerId = new System.Collections.Generic.Dictionary<uint, Server>();

            foreach (var server in radiusSettings.Servers)
            {
                // Example: with TACACS ids 0 and 2, the first RADIUS server gets 1 and the next
                // gets 3.
                var serverId = NextServerId(config.Servers);
                var cloned = Clone(server, serverId);
                config.Servers.Add(cloned);
                newServersByOldServerId.Add(server.Id, cloned);
            }

            foreach (var serverGroup in radiusSettings.ServerGroups)
            {
                var oldServersForGroup = ServersOf(serverGroup);
                var serverGroupId = NextServerGroupId(config.ServerGroups);
                var cloned = Clone(serverGroup, serverGroupId);
                config.ServerGroups.Add(cloned);
                foreach (var oldServer in oldServersForGroup)
                    AddServer(cloned, newServersByOldServerId[oldServer.Id]);
            }

            return config;
        }

        /// <summary>
        /// Counts up from 0 to the lowest unused id, rescanning the list at each step.
        /// </summary>
        private uint NextServerId(System.Collections.Generic.IList<Server> servers)
        {
            uint nextId = 0;
            while (servers.Any(sg => sg.Id == nextId))
                nextId++;
            return nextId;
        }

        private uint NextServerGroupId(System.Collections.Generic.IList<ServerGroup> serverGroups)
        {
            uint nextId = 0;
            while (serverGroups.Any(sg => sg.Id == nextId))
                nextId++;
            return nextId;
        }

        private System.Collections.Generic.IEnumerable<Server> ServersOf(ServerGroup serverGroup)
        {
            if (serverGroup is RadiusServerGroup radiusSg)
                return radiusSg.Servers;
            // Any subtype other than the two group kinds makes this cast throw.
            return ((TacacsServerGroup) serverGroup).Servers;
        }

        private void AddServer(ServerGroup serverGroup, Server server)
        {
            if (serverGroup is RadiusServerGroup radiusSg)
                radiusSg.Servers.Add((RadiusServer) server);
            else
                ((TacacsServerGroup) serverGroup).Servers.Add((TacacsServer) server);
        }

        /// <summary>
        /// Copies scalar fields only; group membership is rebuilt by the merge through AddServer.
        /// </summary>
        private Server Clone(Server sourceServer, uint id)
        {
            Server server;
            if (sourceServer is RadiusServer)
                server = new RadiusServer();
            else
                server = new TacacsServer();

            server.Id = id;
            server.Address = sourceServer.Address;
            server.Password = sourceServer.Password;
            server.Port = sourceServer.Port;
            server.Description = sourceServer.Description;
            server.UseForAuthentication = sourceServer.UseForAuthentication;

            return server;
        }

        /// <summary>
        /// Members are not copied; the merge adds the cloned servers afterwards.
        /// </summary>
        private ServerGroup Clone(ServerGroup sourceServerGroup, uint id)
        {
            ServerGroup serverGroup;
            if (sourceServerGroup is RadiusServerGroup)
                serverGroup = new RadiusServerGroup();
            else
                serverGroup = new TacacsServerGroup();

            serverGroup.Id = id;
            serverGroup.Description = sourceServerGroup.Description;
            serverGroup.UseForAuthentication = sourceServerGroup.UseForAuthentication;

            return serverGroup;
        }

        private bool ApplyInstanceSettings(Configuration appliedRemoteAuthServerSettings)
        {
            // With no servers and no groups, no instance is created and false skips the VLAN
            // bindings.
            if (!appliedRemoteAuthServerSettings.ServerGroups.Any() && !appliedRemoteAuthServerSettings.Servers.Any())
                return false;

            Exec(commandLine: $"dot1x-auth {Id8021XInstance}", endContext: $"/config/aaa/dot1x-auth-{Id8021XInstance}");
            Exec("description \"Set by DorroZa\"");
            Exec("enable");

            // A flagged group takes precedence over a flagged server; if neither is flagged, the
            // instance is enabled without a method line.
            var serverGroup = appliedRemoteAuthServerSettings.ServerGroups.FirstOrDefault(sg => sg.UseForAuthentication);
            var server = appliedRemoteAuthServerSettings.Servers.FirstOrDefault(s => s.UseForAuthentication);

            if (serverGroup != null)
                Exec($"method group {serverGroup.Id}");
            else if (server != null)
                Exec($"method server {server.Id}");

            EndContext();
            ContextMustBe("/config/aaa");

            return true;
        }

        private void ApplyVlanSettings(DeviceConfiguration vlanConfig)
        {
            foreach (var vlan in vlanConfig.Configurations)
            {
                VlanSettings vlanSettings;
                // VLANs absent from Settings.VlanSettings or not enabled are left unbound.
                if (!Settings.VlanSettings.TryGetValue(vlan.Vid, out vlanSettings))
                    continue;
                if (!vlanSettings.Is8021xEnabled)
                    continue;
                ApplyVlanSettings(vlan.Vid, vlanSettings);
            }
        }

        private void ApplyVlanSettings(uint vid, VlanSettings vlanSettings)
        {
            ContextMustBe("/config");
            Exec(commandLine: $"vlan {vid}", endContext: $"/config/vlan-{vid}");
            Exec(commandLine: $"dot1x-auth {Id8021XInstance}");
            // Excluded port names are joined with commas and no spaces; the except-auth command is
            // skipped when no port is excluded.
            var ports = vlanSettings.ExclusionPorts.Where(p => p.IsExcluded).ToList();
            if (ports.Any())
                Exec(commandLine: $"except-auth {Join(",", ports.Select(p => p.PortName.QualifiedName))}");
            EndContext();
            ContextMustBe("/config");
        }
    }
}
