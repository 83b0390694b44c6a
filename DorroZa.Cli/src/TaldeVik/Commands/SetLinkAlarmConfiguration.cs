/*
 * Turns link alarms on or off for a chosen set of ports, working from root. DisableOnAllPorts
 * clears alarms on all DSL and Ethernet ports without any lookup. Every other operation first
 * reads the VLAN configuration and picks its ports from that: ports with link up other than the
 * host's, ports tagged in any VLAN, ports untagged in any VLAN, FRNT ports, or RSTP-enabled ports
 * that are not admin edge. Each port is configured by entering its port context, setting or
 * clearing the alarm, and returning to root. The finally block aborts to root even on failure.
 */
using System.Collections.Generic;
using System.Linq;
using DorroZa.Common;
using DorroZa.Common.GeneralSettings;
using DorroZa.Cli.Commands.Exceptions;
using Dto = DorroZa.Cli.TaldeVik.Commands.Dto;
using Internal = DorroZa.Cli.TaldeVik.Commands.Internal;

namespace DorroZa.Cli.TaldeVik.Commands
{
    public class SetLinkAlarmConfiguration : Command
    {
        public SetLinkAlarmConfiguration(LinkAlarmOperation operation, Common.LldpPortId hostPortId)
        {
            Operation = operation;
            HostPortId = hostPortId;
        }

        public LinkAlarmOperation Operation { get; }
        public Common.LldpPortId HostPortId { get; }

        public override void Execute()
        {
            ContextMustBe("/");

            try
            {
                if (Operation == LinkAlarmOperation.DisableOnAllPorts)
                {
                    // On devices without a given port type, the "bad port range" check in
                    // SetLinkAlarmStateOnPort skips that type instead of failing.
                    SetLinkAlarmStateOnPort("dsl all", false);
                    SetLinkAlarmStateOnPort("eth all", false);
                    return;
                }

                // GetVlanConfigurations requires root, which holds here because nothing has
                // changed context yet.
                var vlanConfig = Exec(new GetVlanConfigurations());

                // The switch has no default case, so any other operation value reads the
                // configuration and changes nothing.
                switch (Operation)
                {
                    case LinkAlarmOperation.EnableOnLinkUpExceptPc:
                    {
                        // Ports without link are skipped, and so is the port whose LLDP id equals
                        // HostPortId.
                        SetLinkAlarmStateOnPorts(vlanConfig.AllPorts.Where(n => n.LinkUp && !n.LldpPortId.Equals(HostPortId)).ToList(), true);
                        break;
                    }

                    case LinkAlarmOperation.EnableOnTaggedPorts:
                    {
                        var allTaggedPorts = vlanConfig.Configurations.SelectMany(configuration => configuration.TaggedPorts).ToList();
                        // A port tagged in several VLANs appears once per VLAN, for example port
                        // 1/3 in both VLAN 10 and VLAN 20. DistinctBy on the name sends commands
                        // for it only once.
                        SetLinkAlarmStateOnPorts(allTaggedPorts.DistinctBy(p => p.Name), true);
                        break;
                    }

                    case LinkAlarmOperation.EnableOnUntaggedPorts:
                    {
                        var allUntaggedPorts = vlanConfig.Configurations.SelectMany(configuration => configuration.UntaggedPorts).ToList();
                        SetLinkAlarmStateOnPorts(allUntaggedPorts.DistinctBy(p => p.Name), true);
                        break;
                    }

                    case LinkAlarmOperation.EnableOnFrntPorts:
                    {
                        SetLinkAlarmStateOnPorts(vlanConfig.AllPorts.Where(n => n.Frnt.IsEitherPort).ToList(), true);
                        break;
                    }

                    case LinkAlarmOperation.EnableOnRstpNonAdminPorts:
                    {
                        SetLinkAlarmStateOnPorts(vlanConfig.AllPorts.Where(n => n.Rstp.IsEnabled && !n.Rstp.IsAdminEdge).ToList(), true);
                        break;
                    }
                }
            }
            finally
            {
                while (Session.CurrentContext.Path != "/")
                {
                    this.AbortContext(false);
                }
            }
        }

        private void SetLinkAlarmStateOnPorts(IEnumerable<Dto.Port> taggedPorts, bool enable)
        {
            foreach (var port in taggedPorts)
            {
                SetLinkAlarmStateOnPort(port.Name, enable);
            }
        }

        private void SetLinkAlarmStateOnPort(Common.SingleTaldeVikPortName portName, bool enable)
        {
            SetLinkAlarmStateOnPort(portName.QualifiedName, enable);
        }

        private void SetLinkAlarmStateOnPort(string rawPortReference, bool enable)
        {
            var cmd = $"config port {rawPortReference}";

            var output = Exec(cmd);
            // Only the first output line is checked, ignoring case. In this case the session is in
            // /config rather than a port context, so one abort returns to root.
            if (output.Count > 0 && output[0].IndexOf("Ambiguous or bad port range or port type", System.StringComparison.OrdinalIgnoreCase) >= 0)
            {
                // Port type not supported on this device.
                this.ContextMustBe("/config");
                this.AbortContext(false);
                return;
            }

            // Empty output means the port context was entered, so the alarm command is sent there.
            if (output.Count == 0)
            {
                Exec(enable ? "link-alarm" : "no link-alarm");
                CheckCancellation();

                // The first "end" leaves the port context for /config, and the second returns to
                // root.
                Exec("end");
                ContextMustBe("/config");
                Exec("end");
                ContextMustBe("/");
                return;
            }

            // Any other output is treated as an error, and the raw lines are passed along with it.
            throw new CommandErrorException("Unrecognized output from: " + cmd, output);
        }
    }
}
