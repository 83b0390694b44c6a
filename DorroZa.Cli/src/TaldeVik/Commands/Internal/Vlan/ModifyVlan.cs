/*
 * Applies a wanted VLAN configuration over the CLI. Starting from '/config', it enters the VLAN's
 * context, removes the unconfigured ports, adds untagged and then tagged ports, sets priority and
 * IGMP snooping, and ends the context. Every command runs against the context path built once in
 * the constructor. The finally block leaves the VLAN context if still in it and checks for
 * '/config' again.
 */
using System;
using DorroZa.Cli.TaldeVik.Commands.Dto;
using DorroZa.Cli.TaldeVik.Commands.Dto.Vlan;
using DorroZa.Common;

namespace DorroZa.Cli.TaldeVik.Commands.Internal.Vlan
{
    using Configuration = DorroZa.Cli.TaldeVik.Commands.Dto.Vlan.Configuration;
    public class ModifyVlan : VlanEditCommandBase
    {
        private readonly Configuration m_wantedVlanConfiguration;
        /// <summary>
        /// The path given before and after each command in the VLAN; for example, Vid 10 gives
        /// '/config/vlan-10'.
        /// </summary>
        private readonly string m_vlanContext;

        public ModifyVlan(Configuration wantedVlanConfiguration)
        {
            if (wantedVlanConfiguration == null)
            {
                throw new ArgumentNullException(nameof(wantedVlanConfiguration));
            }

            m_wantedVlanConfiguration = wantedVlanConfiguration;
            m_vlanContext = $"/config/vlan-{m_wantedVlanConfiguration.Vid}";
        }

        public override void Execute()
        {
            ContextMustBe("/config");

            try
            {
                // Enter/create VLAN context
                Exec($"vlan {m_wantedVlanConfiguration.Vid}", "/config", m_vlanContext);

                // Remove unconfigured ports
                foreach(var unconfiguredPort in m_wantedVlanConfiguration.UnconfiguredPorts)
                {
                    // Unconfigured ports are taken out of both memberships before any port is
                    // added.
                    NotTagged(unconfiguredPort);
                    NotUntagged(unconfiguredPort);
                }

                // Set any untagged ports
                foreach (var untaggedPort in m_wantedVlanConfiguration.UntaggedPorts)
                {
                    Untagged(untaggedPort);
                }

                // Set any tagged ports
                foreach (var taggedPort in m_wantedVlanConfiguration.TaggedPorts)
                {
                    Tagged(taggedPort);
                }

                Priority(m_wantedVlanConfiguration.Priority);
                IgmpSnoopingEnabled((m_wantedVlanConfiguration.IgmpSnoopingEnabled));

                // Reached only if every step succeeded; otherwise the finally block aborts the
                // VLAN context instead.
                EndContext();
            }
            finally
            {
                // In case we did not return to /config, leave the VLAN context if we're there.
                if(Session.CurrentContext.Path == m_vlanContext)
                    AbortContext();

                ContextMustBe("/config");
            }
        }

        private void Priority(int priority)
        {
            // A negative priority clears it: -1 sends 'no priority', while 0 sends 'priority 0'
            // and 5 sends 'priority 5'.
            var cmd = priority < 0 ? "no priority" : $"priority {priority}";
            Exec(cmd, m_vlanContext, m_vlanContext);
        }

        private void IgmpSnoopingEnabled(bool igmpSnoopingEnabled)
        {
            var cmd = igmpSnoopingEnabled ? "igmp" : "no igmp";
            Exec(cmd, m_vlanContext, m_vlanContext);
        }

        private void NotTagged(Port port)
        {
            // Cancellation is checked before each port command, so a cancelled run stops between
            // commands and the finally block still leaves the VLAN context.
            CheckCancellation();
            Exec($"no tagged {GetPortTypeString(port.Name)} {port.Name.UnqualifiedName}",
                m_vlanContext,
                m_vlanContext);
        }

        private void NotUntagged(Port port)
        {
            CheckCancellation();
            Exec($"no untagged {GetPortTypeString(port.Name)} {port.Name.UnqualifiedName}",
                m_vlanContext,
                m_vlanContext);
        }

        private void Untagged(Port port)
        {
            // Each port is dropped from the opposite membership before it is added. For example,
            // an Ethernet port with UnqualifiedName 3 sends 'no tagged eth 3' and then 'untagged
            // eth 3'; Tagged mirrors this with 'no untagged'.
            NotTagged(port);
            CheckCancellation();
            Exec($"untagged {GetPortTypeString(port.Name)} {port.Name.UnqualifiedName}",
                m_vlanContext,
                m_vlanContext);
        }

        private void Tagged(Port port)
        {
            NotUntagged(port);
            CheckCancellation();
            Exec($"tagged {GetPortTypeString(port.Name)} {port.Name.UnqualifiedName}",
                m_vlanContext,
                m_vlanContext);
        }
    }
}
