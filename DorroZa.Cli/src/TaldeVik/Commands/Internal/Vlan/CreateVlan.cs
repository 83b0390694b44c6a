/*
 * Creates a VLAN from a Configuration on a session that must be at /config, by entering the new
 * VLAN's context and sending one command per setting. The VLAN id picks both the command "vlan N"
 * and the context path "/config/vlan-N" that every later Exec expects to start and end in.
 * Priority, IGMP snooping, then each tagged and each untagged port are applied in turn, with a
 * cancellation check before each port. A finally block returns the session to /config whether the
 * commands succeed, fail or are cancelled.
 */
using System;

using DorroZa.Cli.TaldeVik.Commands.Dto.Vlan;

namespace DorroZa.Cli.TaldeVik.Commands.Internal.Vlan
{
    using Configuration = DorroZa.Cli.TaldeVik.Commands.Dto.Vlan.Configuration;
    /// <summary>Adds a VLAN.</summary>
    public class CreateVlan : VlanEditCommandBase
    {
        public CreateVlan(Configuration configuration)
        {
            if (configuration == null)
            {
                throw new ArgumentNullException("configuration");
            }

            m_configuration = configuration;
        }

        /// <summary>Performs the actual execution.</summary>
        public override void Execute()
        {
            // For Vid 10 this path is "/config/vlan-10", the context "vlan 10" is expected to
            // enter from /config.
            ContextMustBe("/config");
            var path = string.Format("/config/vlan-{0}", m_configuration.Vid);
            try
            {
                Exec(string.Format("vlan {0}", m_configuration.Vid), "/config", string.Format("/config/vlan-{0}", m_configuration.Vid));
                // A Priority of -1 removes the priority; any other value is sent as a number.
                Exec(m_configuration.Priority == -1 ? "no priority" : string.Format("priority {0}", m_configuration.Priority), path, path);
                Exec(m_configuration.IgmpSnoopingEnabled ? "igmp" : "no igmp", path, path);
                foreach (var port in m_configuration.TaggedPorts)
                {
                    CheckCancellation();
                    Exec(string.Format("tagged {0} {1}", GetPortTypeString(port.Name), port.Name.UnqualifiedName), path, path);
                }
                foreach (var port in m_configuration.UntaggedPorts)
                {
                    CheckCancellation();
                    Exec(string.Format("untagged {0} {1}", GetPortTypeString(port.Name), port.Name.UnqualifiedName), path, path);
                }
                // If any command throws, this is skipped and the finally block below aborts the
                // VLAN context instead.
                EndContext();
            }
            finally
            {
                // The finally block also runs after a successful EndContext, when the session has
                // already left the VLAN context and no abort is sent.
                if (Session.CurrentContext.Path == path)
                {
                    AbortContext();
                }
                ContextMustBe("/config");
            }
        }

        private readonly Configuration m_configuration;
    }
}
