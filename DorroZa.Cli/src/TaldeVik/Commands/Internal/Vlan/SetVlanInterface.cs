/*
 * Applies an interface configuration to a named interface, starting and ending at /config with "if
 * NAME" entering "/config/iface-NAME". The enable state is always sent, the distance only for OS
 * version 4.14.0 or later, and then either the version 5 or the version 4 address and service
 * settings. The version check casts the Interface to a matching subtype, so the caller must pass a
 * TaldeVik5XInterface for version 5 devices and a TaldeVik4XInterface otherwise, or the cast
 * throws. On any exception the interface context is aborted if still current and the exception is
 * rethrown.
 */
using System.Collections.Generic;
using System.Linq;

using DorroZa.Cli.TaldeVik.Commands.Dto.Vlan;

namespace DorroZa.Cli.TaldeVik.Commands.Internal.Vlan
{
    /// <summary>Sets the interface on a VLAN.</summary>
    public class SetVlanInterface : Command
    {
        private readonly DorroZa.Cli.TaldeVik.Commands.Dto.Vlan.Interface m_interface;
        private readonly string m_interfaceName;

        /// <summary>Initializes a new instance of the <see cref="SetVlanInterface">Set VLAN Interface Command</see> class.</summary>
        /// <param name="interfaceName">The name of the interface to set.</param>
        /// <param name="interface">The interface configuration to set.</param>
        public SetVlanInterface(string interfaceName, Interface @interface)
        {
            if (interfaceName == null)
            {
                throw new global::System.ArgumentNullException("interfaceName");
            }
            if (@interface == null)
            {
                throw new global::System.ArgumentNullException("interface");
            }

            m_interfaceName = interfaceName;
            m_interface = @interface;
        }

        /// <summary>Performs the actual execution.</summary>
        public override void Execute()
        {
            ContextMustBe("/config");
            var path = string.Format("/config/iface-{0}", m_interfaceName);
            GoToContext(string.Format("if {0}", m_interfaceName), path);
            try
            {
                ExecNoOutput(m_interface.IsEnabled ? "enable" : "no enable");
                // Earlier OS versions get no distance command at all, so Distance is ignored
                // there.
                if (OsVersion.CompareTo(new Common.Version(4, 14, 0)) >= 0)
                {
                    ExecNoOutput(string.Format("distance {0}", m_interface.Distance));
                }
                if (OsVersion.Fullfills(Common.Version.Version5))
                {
                    // The cast happens inside the try, so a wrong subtype also triggers the abort
                    // in the catch block.
                    SetTaldeVik5XInterface((TaldeVik5XInterface)m_interface);
                }
                else
                {
                    SetTaldeVik4XInterface((TaldeVik4XInterface)m_interface);
                }
                // Unlike CreateVlan, cleanup happens only in the catch block, so on success the
                // session leaves the interface context solely through EndContext.
                EndContext();
                ContextMustBe("/config");
            }
            catch
            {
                // The abort is guarded because a failure in GoToContext or after EndContext may
                // leave the session elsewhere.
                if (Session.CurrentContext.Path == path)
                {
                    AbortContext();
                }
                throw;
            }
        }

        private void SetTaldeVik5XInterface(TaldeVik5XInterface @interface)
        {
            // All three address modes are removed first, so after this method exactly the modes
            // flagged on the interface remain.
            Exec("no inet static");
            Exec("no inet link-local");
            Exec("no inet dhcp");
            if (@interface.IsLinkLocalAddressEnabled)
            {
                // Each enabling inet command is followed by "end" before the next one is sent.
                Exec("inet link-local");
                Exec("end");
            }
            if (@interface.IsDhcpEnabled)
            {
                Exec("inet dhcp");
                Exec("end");
            }
            // Each static address gets its own "inet static" command; an empty list leaves no
            // static address.
            foreach (var address in @interface.Addresses)
            {
                Exec(string.Format("inet static {0}", address));
                Exec("end");
            }
        }

        private void SetTaldeVik4XInterface(TaldeVik4XInterface @interface)
        {
            // Clearing the addresses first means a disabled IP address leaves the interface with
            // none, and the commands below only add.
            ExecNoOutput("no address");
            if (@interface.IsIpAddressEnabled)
            {
                // A null primary address selects dynamic addressing; otherwise static mode is set
                // before the address is given.
                if (@interface.PrimaryAddress == null)
                {
                    ExecNoOutput("inet dynamic");
                }
                else
                {
                    ExecNoOutput("inet static");
                    ExecNoOutput(string.Format("address {0}", @interface.PrimaryAddress));
                }
                if (@interface.SecondaryAddress != null)
                {
                    ExecNoOutput(string.Format("address {0} secondary", @interface.SecondaryAddress));
                }
            }

            // The two lists are complements over the same five services, so each service ends up
            // in exactly one of them.
            var enabledServices = GetEnabledServices(@interface).ToArray();
            var disabledServices = GetDisabledServices(@interface).ToArray();

            // For SSH and HTTPS enabled this sends "no man http ipconfig snmp" and then "man ssh
            // https"; an empty list sends nothing.
            if (disabledServices.Length > 0)
            {
                ExecNoOutput(string.Format("no man {0}", string.Join(" ", disabledServices)));
            }
            if (enabledServices.Length > 0)
            {
                ExecNoOutput(string.Format("man {0}", string.Join(" ", enabledServices)));
            }

        }

        private IEnumerable<string> GetEnabledServices(TaldeVik4XInterface @interface)
        {
            if (@interface.IsSshEnabled)
            {
                yield return "ssh";
            }
            if (@interface.IsHttpEnabled)
            {
                yield return "http";
            }
            if (@interface.IsHttpsEnabled)
            {
                yield return "https";
            }
            if (@interface.IsIpConfigEnabled)
            {
                yield return "ipconfig";
            }
            if (@interface.IsSnmpEnabled)
            {
                yield return "snmp";
            }
        }

        private IEnumerable<string> GetDisabledServices(TaldeVik4XInterface @interface)
        {
            if (!@interface.IsSshEnabled)
            {
                yield return "ssh";
            }
            if (!@interface.IsHttpEnabled)
            {
                yield return "http";
            }
            if (!@interface.IsHttpsEnabled)
            {
                yield return "https";
            }
            if (!@interface.IsIpConfigEnabled)
            {
                yield return "ipconfig";
            }
            if (!@interface.IsSnmpEnabled)
            {
                yield return "snmp";
            }
        }
    }
}
