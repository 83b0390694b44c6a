/*
 * Rebuilds the remote authentication servers and server groups in the aaa context: existing groups
 * and servers are removed, then each one in the supplied configuration is recreated. The
 * constructor flag decides whether the command starts at "/" and enters aaa itself, or expects an
 * enclosing command to have placed the session in /config/aaa already. Servers are written before
 * groups, so the server ids listed on group lines refer to entries created earlier in the same
 * run. The finally block returns the session to whichever context the command started in.
 */
using System;
using System.Linq;
using DorroZa.Cli.TaldeVik.Commands.Dto.RemoteAuthServer;

namespace DorroZa.Cli.TaldeVik.Commands
{
    public class SetRemoteAuthServersConfiguration : Command
    {
        /// <summary>
        /// assumeAaaContextOnEntry sets both the context required on entry and the context the
        /// finally block unwinds to.
        /// </summary>
        public SetRemoteAuthServersConfiguration(Dto.RemoteAuthServer.Configuration configuration, bool assumeAaaContextOnEntry)
        {
            if (configuration == null)
                throw new ArgumentNullException("configuration");

            m_configuration = configuration;
            m_assumeAaaContextOnEntry = assumeAaaContextOnEntry;
        }

        public override void Execute()
        {
            // The starting context is checked against the flag before any change is sent.
            ContextMustBe(m_assumeAaaContextOnEntry ? "/config/aaa" : "/");

            try
            {
                if (!m_assumeAaaContextOnEntry)
                    GoToContext("/config/aaa");

                // Clearing both kinds first means only the entries in m_configuration remain
                // afterwards.
                Exec("no server-group");
                Exec("no remote-server");

                ApplyRadiusServerSettings();
                ApplyRadiusServerGroupSettings();
            }
            finally
            {
                if (m_assumeAaaContextOnEntry)
                {
                    while (Session.CurrentContext.Path != "/config/aaa")
                        AbortContext(false);
                }
                else 
                {
                    while (Session.CurrentContext.Path != "/")
                        AbortContext(false);
                }
            }
        }

        private void ApplyRadiusServerSettings()
        {
            foreach (var server in m_configuration.Servers)
            {
                // Each server gets its own context; for example, Id 3 opens
                // "/config/aaa/remote-server-3", and EndContext returns to aaa before the next
                // server.
                Exec("remote-server " + server.Id, null, "/config/aaa/remote-server-" + server.Id);

                // The type line is sent only when OsVersion fulfils the parsed version. Any server
                // that is not a RadiusServer is typed as tacacs.
                if (OsVersion.Fullfills(DorroZa.Common.Version.Parse("4.21.0")))
                {
                    if (server is RadiusServer)
                        Exec("type radius");
                    else
                        Exec("type tacacs");
                }

                // Null or empty description, password and address are skipped rather than sent
                // blank, while auth-port is sent for every server.
                if (!string.IsNullOrEmpty(server.Description))
                    Exec("description \"" + server.Description + "\"");
                if (!string.IsNullOrEmpty(server.Password))
                    Exec("password \"" + server.Password + "\"");
                if (!string.IsNullOrEmpty(server.Address))
                    Exec("address " + server.Address);
                Exec("auth-port " + server.Port);

                EndContext();
                ContextMustBe("/config/aaa");
            }
        }

        private void ApplyRadiusServerGroupSettings()
        {
            foreach (var serverGroup in m_configuration.ServerGroups)
            {
                Exec("server-group " + serverGroup.Id, null, "/config/aaa/server-group-" + serverGroup.Id);

                if (!string.IsNullOrEmpty(serverGroup.Description))
                    Exec("description \"" + serverGroup.Description + "\"");

                if (OsVersion.Fullfills(DorroZa.Common.Version.Parse("4.21.0")))
                {
                    if (serverGroup is RadiusServerGroup)
                        Exec("type radius");
                    else
                        Exec("type tacacs");
                }

                // Servers are read from the group's concrete type; a group must be either
                // RadiusServerGroup or TacacsServerGroup for the cast to succeed.
                var servers = serverGroup is RadiusServerGroup
                                  ? (System.Collections.Generic.IEnumerable<Server>)((RadiusServerGroup)serverGroup).Servers
                                  : ((TacacsServerGroup)serverGroup).Servers;
                var serverList = servers.ToList();
                // Ids are joined with commas into one line; for example, servers 1 and 4 give
                // "server 1,4". A group with no servers gets no server line.
                if (serverList.Any())
                    Exec(string.Format("server {0}", String.Join(",", serverList.Select(s => string.Format("{0}", s.Id)))));

                EndContext();
                ContextMustBe("/config/aaa");
            }
        }

        private readonly bool m_assumeAaaContextOnEntry;
        private readonly Dto.RemoteAuthServer.Configuration m_configuration;
    }
}
