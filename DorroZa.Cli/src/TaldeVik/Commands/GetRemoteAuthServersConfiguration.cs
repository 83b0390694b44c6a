/*
 * Reads the remote authentication servers and server groups from a CLI session and returns them as
 * one Configuration. It lists entries in the /config/aaa context, enters each entry's sub-context,
 * and parses its "show" output line by line with the regexes at the bottom. Servers are read
 * before groups, because group members are looked up by id in the server list that is already
 * built. Cancellation is checked after each phase. The finally block unwinds nested contexts until
 * the session is back in the context it started from.
 */
namespace DorroZa.Cli.TaldeVik.Commands {
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;
    using Dto.RemoteAuthServer;

    public class GetRemoteAuthServersConfiguration : Command<Configuration> {
        /// <summary>
        /// When true, the session is expected to start in /config/aaa and is returned there.
        /// Otherwise it is expected to start and end at the root.
        /// </summary>
        private readonly bool m_assumeAaaContextOnEntry;

        public GetRemoteAuthServersConfiguration(bool assumeAaaContextOnEntry) {
            m_assumeAaaContextOnEntry = assumeAaaContextOnEntry;
        }

        public override Configuration Execute() {
            ContextMustBe(m_assumeAaaContextOnEntry ? "/config/aaa" : "/");
            try {
                if (!m_assumeAaaContextOnEntry) {
                    GoToContext("/config/aaa");
                }

                IList<Server> servers = GetConfiguredServers();
                CheckCancellation();
                Configuration configuration = new Configuration { Servers = servers, ServerGroups = GetConfiguredServerGroups(servers) };
                CheckCancellation();
                return configuration;
            } finally {
                if (m_assumeAaaContextOnEntry) {
                    // Each AbortContext call leaves one level of context. Looping covers a failure
                    // inside a server or group sub-context, where the reader's own abort was never
                    // reached.
                    while (Session.CurrentContext.Path != "/config/aaa") {
                        AbortContext(ignoreEndContext: false);
                    }
                } else {
                    while (Session.CurrentContext.Path != "/") {
                        AbortContext(ignoreEndContext: false);
                    }
                }
            }
        }

        private IList<Server> GetConfiguredServers() {
            // Only lines that start with a numeric id followed by letters are kept, so header
            // lines are dropped. For example, "3 TACACS+" gives id 3, and the type capture
            // "TACACS" is not "radius", so the entry becomes a TACACS server. ToList forces each
            // entry to be visited in order.
            return Exec("show remote-server").Where(l => s_idAndType.IsMatch(l)).Select(l => {
                Match m = s_idAndType.Match(l);
                return new {
                    id = uint.Parse(m.Groups["id"].Value),
                    isRadius = m.Groups["type"].Value.ToLower() == "radius"
                };
            }).Select(e => GetRemoteServerSettings(e.id, e.isRadius)).ToList();
        }

        private Server GetRemoteServerSettings(uint id, bool isRadius) {
            Exec($"remote-server {id}", "/config/aaa", $"/config/aaa/remote-server-{id}");
            // Fields missing from the output stay null, and the port stays 0. A value of "n/a" in
            // any case is stored as an empty string.
            string description = null, address = null, password = null;
            int port = 0;
            foreach (string line in Exec("show")) {
                Match m = s_descLine.Match(line);
                if (m.Success) {
                    description = IsNa(m.Groups["desc"].Value) ? "" : m.Groups["desc"].Value;
                    continue;
                }

                m = s_addrLine.Match(line);
                if (m.Success) {
                    address = IsNa(m.Groups["addr"].Value) ? "" : m.Groups["addr"].Value;
                    continue;
                }

                // A plain number such as "Auth port : 49" matches here. "Auth port : Auto (1812)"
                // fails this pattern and falls through to the Auto pattern, which yields 1812.
                m = s_authPortLine.Match(line);
                if (m.Success) {
                    port = int.Parse(m.Groups["port"].Value);
                    continue;
                }
                m = s_authAutoPortLine.Match(line);
                if (m.Success) {
                    port = int.Parse(m.Groups["port"].Value);
                    continue;
                }

                m = s_passwordLine.Match(line);
                if (m.Success) {
                    password = IsNa(m.Groups["password"].Value) ? "" : m.Groups["password"].Value;
                }
            }
            // Returning to /config/aaa lets the next entry's sub-context be entered from the
            // expected parent.
            AbortContext(false);
            ContextMustBe("/config/aaa");

            // Both server types receive the same fields; only the concrete type follows the listed
            // protocol.
            return isRadius
                ? new RadiusServer { Id = id, Description = description, Address = address, Port = port, Password = password }
                : (Server)new TacacsServer { Id = id, Description = description, Address = address, Port = port, Password = password };
        }

        private bool IsNa(string value) {
            return string.Equals(value, "n/a", StringComparison.OrdinalIgnoreCase);
        }

        private IList<ServerGroup> GetConfiguredServerGroups(IList<Server> servers) {
            return Exec("show server-group").Where(l => s_idAndType.IsMatch(l)).Select(l => {
                Match m = s_idAndType.Match(l);
                return new {
                    id = uint.Parse(m.Groups["id"].Value),
                    isRadius = m.Groups["type"].Value.ToLower() == "radius"
                };
            }).Select(e => GetRemoteServerGroupSettings(e.id, servers, e.isRadius)).ToList();
        }

        private ServerGroup GetRemoteServerGroupSettings(uint id, IList<Server> servers, bool isRadius) {
            Exec($"server-group {id}", "/config/aaa", $"/config/aaa/server-group-{id}");
            string description = null;
            List<Server> linkedServers = new List<Server>();
            foreach (string line in Exec("show")) {
                Match m = s_descLine.Match(line);
                if (m.Success) {
                    description = IsNa(m.Groups["desc"].Value) ? "" : m.Groups["desc"].Value;
                    continue;
                }

                m = s_serversLine.Match(line);
                if (m.Success) {
                    // "1,3" yields ids 1 and 3, and empty items from stray commas are skipped. An
                    // id with no configured server adds null. SingleOrDefault throws if two
                    // servers share an id.
                    foreach (uint serverId in m.Groups["servers"].Value.Split(new[] { ','}, StringSplitOptions.RemoveEmptyEntries).Select(uint.Parse)) {
                        linkedServers.Add(servers.SingleOrDefault(s => s.Id == serverId));
                    }
                }
            }

            AbortContext(false);
            ContextMustBe("/config/aaa");

            // OfType drops nulls and members of the other protocol, so a RADIUS group keeps only
            // RadiusServer entries.
            return isRadius
                ? new RadiusServerGroup { Id = id, Description = description, Servers = linkedServers.OfType<RadiusServer>().ToList() }
                : (ServerGroup)new TacacsServerGroup { Id = id, Description = description, Servers = linkedServers.OfType<TacacsServer>().ToList() };
        }

        private static readonly Regex s_idAndType = new Regex("^(?<id>[0-9]+)\\s+(?<type>[a-z]+)", RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Singleline);
        /// <summary>
        /// Each field pattern is anchored at the start of the line. It needs exactly one whitespace
        /// character after the colon, which stays out of the capture. The capture stops at a line
        /// break.
        /// </summary>
        private static readonly Regex s_descLine = new Regex("^description\\s*:\\s(?<desc>[^\\r\\n]+)", RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex s_addrLine = new Regex("^server address\\s*:\\s(?<addr>[^\\r\\n]+)", RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex s_authPortLine = new Regex("^auth port\\s*:\\s(?<port>[0-9]+)", RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex s_authAutoPortLine = new Regex("^auth port\\s*:\\sAuto\\s\\((?<port>[0-9]+)", RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex s_passwordLine = new Regex("^password\\s*:\\s(?<password>[^\\r\\n]+)", RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Singleline);
        private static readonly Regex s_serversLine = new Regex("^server\\(s\\)\\s*:\\s(?<servers>[^\\r\\n]+)", RegexOptions.Compiled | RegexOptions.IgnoreCase | RegexOptions.Singleline);
    }
}
