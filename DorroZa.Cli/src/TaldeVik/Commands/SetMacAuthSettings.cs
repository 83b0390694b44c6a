/*
 * Reconfigures MAC-based authentication on the device through its context-based command shell,
 * then saves the running configuration to startup. Execute reads the VLAN configuration once and
 * clears MAC-auth from every listed VLAN and from the aaa context. It then writes the address list
 * and the per-VLAN settings, and finally runs a disable pass and an enable pass driven by each
 * port's IsEnabled flag. Each helper opens the contexts it needs and closes them again, and
 * ContextMustBe checks pin the session to "/config" or "/" between steps. CheckCancellation runs
 * between phases, and the finally block backs out to "/" however Execute exits.
 */
using System;
using System.Linq;
using DorroZa.Cli.TaldeVik.Commands.Dto.MacAuth;
using DorroZa.Cli.TaldeVik.Commands.Dto.Vlan;

namespace DorroZa.Cli.TaldeVik.Commands
{
    using Configuration = DorroZa.Cli.TaldeVik.Commands.Dto.Vlan.Configuration;
    public class SetMacAuthSettings : Command
    {
        /// <summary>
        /// Requested per-port settings; Ports feeds the address list, the trunk except-auth lines
        /// and both enable passes.
        /// </summary>
        private readonly Settings m_portSettings;

        public SetMacAuthSettings(Settings portSettings)
        {
            if (portSettings == null)
                throw new ArgumentNullException("portSettings");
            m_portSettings = portSettings;
        }

        public override void Execute()
        {
            try
            {
                // The VLAN list is read once and passed to both clearing and applying, so both
                // phases cover the same set of VLANs.
                var vlanConfig = this.Exec(new GetVlanConfigurations());
                CheckCancellation();
                // Clearing comes first, so the aaa list and every VLAN start with no mac-auth
                // setting before ApplySettings recreates them.
                ClearAllSettings(vlanConfig);
                CheckCancellation();
                ApplySettings(vlanConfig, m_portSettings.Ports);
                CheckCancellation();
                // The two predicates are complementary, so each port lands in exactly one pass,
                // and disabled ports are handled before enabled ones.
                DisablePorts(m_portSettings.Ports.Where(p => !p.IsEnabled));
                CheckCancellation();
                EnablePorts(m_portSettings.Ports.Where(p => p.IsEnabled));
                CheckCancellation();

                // Saving needs the top context, which every preceding phase returns to.
                ContextMustBe("/");
                Exec(new CopyRunningToStart());
            }
            finally
            {
                // Backs out of whatever context a failed or cancelled phase left open, one
                // AbortContext call per loop, until the path is "/".
                while (Session.CurrentContext.Path != "/")
                    AbortContext(false);

                ContextMustBe("/");
            }
        }

        /// <summary>
        /// Starts at "/" and enters aaa for the list settings, then works on the VLANs from
        /// /config, and leaves the session at "/" again.
        /// </summary>
        private void ApplySettings(DeviceConfiguration vlanConfig, System.Collections.Generic.IList<PortMacAuthInfo> portMacAuthInfos)
        {
            GoToContext("/config/aaa");
            ApplyMacAuthListSettings();
            // ApplyMacAuthListSettings already ends one context itself; this second EndContext
            // must leave the session at /config, which the next check enforces.
            EndContext();
            ContextMustBe("/config");

            ApplyVlanSettings(vlanConfig, portMacAuthInfos);
            ContextMustBe("/config");

            EndContext();
            ContextMustBe("/");
        }

        /// <summary>
        /// Each port context is entered and left on its own; the single /config context opened here
        /// is ended after the loop, returning to "/".
        /// </summary>
        void DisablePorts(System.Collections.Generic.IEnumerable<PortMacAuthInfo> disablePorts)
        {
            GoToContext("/config");
            foreach (var port in disablePorts)
                DisablePort(port);
            EndContext();
        }

        void EnablePorts(System.Collections.Generic.IEnumerable<PortMacAuthInfo> enablePorts)
        {
            GoToContext("/config");
            foreach (var port in enablePorts)
                EnablePort(port);
            EndContext();
        }

        void EnablePort(PortMacAuthInfo port)
        {
            // "port <name>" enters that port's context, and EndContext("/config") returns
            // explicitly, so every loop iteration starts from /config.
            ExecNoOutput("port " + port.PortName.QualifiedName);
            Exec("enable");
            EndContext("/config");
            ContextMustBe("/config");
        }

        void DisablePort(PortMacAuthInfo port)
        {
            ExecNoOutput("port " + port.PortName.QualifiedName);
            Exec("no enable");
            EndContext("/config");
            ContextMustBe("/config");
        }

        /// <summary>
        /// Starts and ends at "/"; it removes mac-auth from each VLAN read earlier, then from the
        /// aaa context.
        /// </summary>
        void ClearAllSettings(DeviceConfiguration vlanConfig)
        {
            GoToContext("/config");

            foreach (var vlan in vlanConfig.Configurations)
                ClearVlanMacAuthSettings(vlan);

            // The third argument names the context this line should lead to, and the two
            // EndContext calls below leave aaa and then config.
            Exec("aaa", null, "/config/aaa");
            Exec("no mac-auth");

            EndContext();
            ContextMustBe("/config");
            EndContext();
            ContextMustBe("/");
        }

        void ClearVlanMacAuthSettings(Configuration vlan)
        {
            // The expected path is built from the VLAN id; for example, Vid 10 gives "vlan 10" and
            // "/config/vlan-10".
            GoToContext("vlan " + vlan.Vid, "/config/vlan-" + vlan.Vid);
            Exec("no mac-auth");
            EndContext();
            ContextMustBe("/config");
        }

        void ApplyVlanSettings(DeviceConfiguration vlanConfig, System.Collections.Generic.IList<PortMacAuthInfo> portMacAuthInfos)
        {
            foreach (var vlan in vlanConfig.Configurations)
            {
                SetVlanMacAuthSettings(vlan, portMacAuthInfos);
            }
        }

        /// <summary>
        /// Each VLAN gets "mac-auth 0", plus one except-auth line for every port flagged IsTrunk;
        /// non-trunk ports add nothing here.
        /// </summary>
        void SetVlanMacAuthSettings(Configuration vlan, System.Collections.Generic.IEnumerable<PortMacAuthInfo> portMacAuthInfos)
        {
            GoToContext("vlan " + vlan.Vid, "/config/vlan-" + vlan.Vid);
            Exec("mac-auth 0");
            foreach (var portInfo in portMacAuthInfos.Where(p => p.IsTrunk))
                Exec("except-auth " + portInfo.PortName.QualifiedName);
            EndContext();
            ContextMustBe("/config");
        }

        void ApplyMacAuthListSettings()
        {
            Exec("mac-auth 0");
            Exec("enable");
            Exec("description \"Set by DorroZa\"");

            // Only non-trunk ports with at least one address produce entries. Each address becomes
            // its own "mac match" line naming that port after "limit", so a port with two
            // addresses yields two lines.
            foreach (var portInfo in m_portSettings.Ports.Where(p => !p.IsTrunk && p.Addresses.Any()))
            {
                foreach (var address in portInfo.Addresses)
                    Exec("mac match " + address + " limit " +
                                       portInfo.PortName.QualifiedName + " description \"Set by DorroZa\"");
            }

            EndContext();
        }
    }
}
