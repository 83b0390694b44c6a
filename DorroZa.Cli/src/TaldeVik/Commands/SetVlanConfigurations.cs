/*
 * Brings the device's VLAN setup in line with a wanted set of configurations keyed by VID.
 * Starting at the root context, it reads the current configurations from the device and computes a
 * list of commands from the differences. It then enters "/config", runs those commands, ends the
 * context and checks the returned output, and copies the running configuration to startup. On any
 * exception it aborts contexts back to "/" and rethrows, so the session is left at the root after
 * a failure.
 */
namespace DorroZa.Cli.TaldeVik.Commands
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Dto;
    using Dto.Vlan;
    using DorroZa.Cli.Commands.Exceptions;
    using Internal.Vlan;

    public class SetVlanConfigurations : Command<SetVlanConfigurationsResults>
    {
        private readonly IDictionary<uint, Configuration> m_deviceVlanConfigurations;

        public IDictionary<uint, Configuration> Configurations => m_deviceVlanConfigurations;

        public SetVlanConfigurations(IEnumerable<Configuration> deviceVlanConfigurations)
        {
            if (deviceVlanConfigurations == null)
            {
                throw new ArgumentNullException(nameof(deviceVlanConfigurations));
            }

            // ToDictionary throws on a repeated Vid, so each wanted VID appears only once.
            m_deviceVlanConfigurations = deviceVlanConfigurations.ToDictionary(c => c.Vid, c => c);
        }

        public override SetVlanConfigurationsResults Execute()
        {
            ContextMustBe("/");

            try
            {
                var deviceVlanConfigurations = Exec<DeviceConfiguration>(new GetVlanConfigurations()).Configurations
                    .ToDictionary(c => c.Vid, c => c);

                // ToArray builds the whole command list before any context change, so comparing
                // the two sets cannot fail midway through the changes.
                var differences = CalculateDiff(deviceVlanConfigurations, m_deviceVlanConfigurations).ToArray();

                if (differences.Length == 0)
                {
                    // With nothing to change, the command neither enters "/config" nor copies
                    // running to startup.
                    return SetVlanConfigurationsResults.Success;
                }

                GoToContext("/config");

                foreach (var delta in differences)
                {
                    // Cancellation is checked before each command, and a cancellation exception
                    // reaches the catch block below like any other failure.
                    CheckCancellation();
                    Exec(delta);
                }

                var output = EndContextWithOutput();

                ContextMustBe("/");

                // Output is accepted only in one form: every line but the last mentions a port
                // being set as untagged, and the last line is the activation-problem message. For
                // example, ["port 3 did not belong to any VLAN, setting as untagged in vlan1",
                // "vlans: problem activating settings."] yields ActivationProblem. Any other
                // non-empty output throws.
                if (output.Count > 0)
                {
                    if (output.Take(output.Count - 1)
                        .Any(line => line.IndexOf("did not belong to any VLAN, setting as untagged in", StringComparison.OrdinalIgnoreCase) < 0))
                    {
                        throw new CommandErrorException("Unexpected output when committing VLAN configuration", output);
                    }

                    if (!output.Last().Equals("vlans: problem activating settings.", StringComparison.OrdinalIgnoreCase))
                    {
                        throw new CommandErrorException("Unexpected output when committing VLAN configuration", output);
                    }
                }

                // This copy also runs when activation reported a problem.
                Exec(new CopyRunningToStart());

                return output.Count > 0 ? SetVlanConfigurationsResults.ActivationProblem : SetVlanConfigurationsResults.Success;
            }
            catch
            {
                // Contexts are aborted one level at a time until the path is "/", however deep the
                // failure left the session.
                while (Session.CurrentContext.Path != "/")
                {
                    AbortContext(false);
                }

                throw;
            }
        }

        /// <summary>
        /// Splits VIDs into three groups: only wanted, only current, and in both. Commands are
        /// produced in this order: deletions, then creations with their interfaces, then changes to
        /// common VLANs, then service status.
        /// </summary>
        private IEnumerable<ICommand> CalculateDiff(IDictionary<uint, Configuration> currentConfigurations, IDictionary<uint, Configuration> wantedConfigurations)
        {
            var addedConfigurations = wantedConfigurations
                .Where(kv => !currentConfigurations.ContainsKey(kv.Key))
                .Select(kv => kv.Value);
            var deletedConfigurationVids = currentConfigurations
                .Where(kv => !wantedConfigurations.ContainsKey(kv.Key))
                .Select(kv => kv.Key);
            var commonConfigurations = wantedConfigurations
                .Where(kv => currentConfigurations.ContainsKey(kv.Key))
                .Select(kv => kv.Key);

            foreach (var vid in deletedConfigurationVids)
            {
                yield return new DeleteVlan(vid);
            }

            foreach (var vlan in addedConfigurations)
            {
                yield return new CreateVlan(vlan);
                // A new VLAN's interface is set separately after creation; VID 10 gives the name
                // "vlan10".
                yield return new SetVlanInterface($"vlan{vlan.Vid}", vlan.Interface);
            }

            foreach (var vid in commonConfigurations)
            {
                // The two checks are independent, so a common VLAN can yield both a ModifyVlan and
                // a SetVlanInterface command.
                if (PortConfigurationOrDetailsDiffers(currentConfigurations[vid], wantedConfigurations[vid]))
                {
                    yield return new ModifyVlan(wantedConfigurations[vid]);
                }

                if (InterfaceSettingsDiffer(currentConfigurations[vid].Interface, wantedConfigurations[vid].Interface))
                {
                    yield return new SetVlanInterface($"vlan{wantedConfigurations[vid].Vid}", wantedConfigurations[vid].Interface);
                }
            }

            // Service status is sent for every wanted VLAN, changed or not; the cast assumes each
            // wanted interface is a TaldeVik5XInterface.
            if (OsVersion.Fullfills(DorroZa.Common.Version.Version5))
            {
                yield return
                    new SetServiceStatus(
                        wantedConfigurations.ToDictionary(c => c.Key, c => MakeServiceStatuses((TaldeVik5XInterface) c.Value.Interface)));
            }
        }

        /// <summary>
        /// Produces exactly five statuses in a fixed order, each Running when its flag is enabled
        /// and NotRunning otherwise.
        /// </summary>
        private IEnumerable<ServiceStatus> MakeServiceStatuses(TaldeVik5XInterface @interface)
        {
            yield return new ServiceStatus(@interface.IsHttpEnabled ? ServiceMode.Running : ServiceMode.NotRunning, Service.Http);
            yield return new ServiceStatus(@interface.IsHttpsEnabled ? ServiceMode.Running : ServiceMode.NotRunning, Service.Https);
            yield return new ServiceStatus(@interface.IsSnmpEnabled ? ServiceMode.Running : ServiceMode.NotRunning, Service.Snmp);
            yield return new ServiceStatus(@interface.IsSshEnabled ? ServiceMode.Running : ServiceMode.NotRunning, Service.Ssh);
            yield return new ServiceStatus(@interface.IsTelnetEnabled ? ServiceMode.Running : ServiceMode.NotRunning, Service.Telnet);
        }

        /// <summary>
        /// The type of the current interface chooses the version-specific comparison, and the
        /// wanted interface is cast to that same type. IsEnabled and Distance are compared in every
        /// case, including when the current interface is neither subtype.
        /// </summary>
        private bool InterfaceSettingsDiffer(Interface currentInterface, Interface wantedInterface)
        {
            if (currentInterface is TaldeVik4XInterface && Interface4xSettingsDiffer((TaldeVik4XInterface) currentInterface, (TaldeVik4XInterface) wantedInterface))
            {
                return true;
            }

            if (currentInterface is TaldeVik5XInterface && Interface5xSettingsDiffer((TaldeVik5XInterface) currentInterface, (TaldeVik5XInterface) wantedInterface))
            {
                return true;
            }

            return currentInterface.IsEnabled != wantedInterface.IsEnabled || currentInterface.Distance != wantedInterface.Distance;
        }

        private bool Interface4xSettingsDiffer(TaldeVik4XInterface currentInterface, TaldeVik4XInterface wantedInterface)
        {
            return currentInterface.IsSshEnabled != wantedInterface.IsSshEnabled ||
                   currentInterface.IsHttpEnabled != wantedInterface.IsHttpEnabled ||
                   currentInterface.IsHttpsEnabled != wantedInterface.IsHttpsEnabled ||
                   currentInterface.IsSnmpEnabled != wantedInterface.IsSnmpEnabled ||
                   currentInterface.IsIpAddressEnabled != wantedInterface.IsIpAddressEnabled ||
                   !Equals(currentInterface.PrimaryAddress, wantedInterface.PrimaryAddress) ||
                   !Equals(currentInterface.SecondaryAddress, wantedInterface.SecondaryAddress) ||
                   currentInterface.IsIpConfigEnabled != wantedInterface.IsIpConfigEnabled;
        }

        /// <summary>
        /// Addresses are compared without regard to order: the counts must match and the sorted
        /// sequences must match pair by pair. For example, [b, a] and [a, b] are equal. Two empty
        /// lists are also equal, because Aggregate on an empty sequence returns its seed, true.
        /// </summary>
        private bool Interface5xSettingsDiffer(TaldeVik5XInterface currentInterface, TaldeVik5XInterface wantedInterface)
        {
            if (currentInterface.IsLinkLocalAddressEnabled != wantedInterface.IsLinkLocalAddressEnabled)
            {
                return true;
            }

            if (currentInterface.IsDhcpEnabled != wantedInterface.IsDhcpEnabled)
            {
                return true;
            }

            if (currentInterface.Addresses.Length != wantedInterface.Addresses.Length)
            {
                return true;
            }

            if (!currentInterface.Addresses.OrderBy(a => a).Zip(wantedInterface.Addresses.OrderBy(a => a), Equals).Aggregate(true, (l, r) => l && r))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// The fields are compared in this order: IGMP snooping, priority, tagged ports, untagged
        /// ports. The first difference found returns true.
        /// </summary>
        private bool PortConfigurationOrDetailsDiffers(Configuration currentConfiguration, Configuration wantedConfiguration)
        {
            if (currentConfiguration.IgmpSnoopingEnabled != wantedConfiguration.IgmpSnoopingEnabled)
            {
                return true;
            }

            if (currentConfiguration.Priority != wantedConfiguration.Priority)
            {
                return true;
            }

            return PortListDiffers(currentConfiguration.TaggedPorts, wantedConfiguration.TaggedPorts) ||
                   PortListDiffers(currentConfiguration.UntaggedPorts, wantedConfiguration.UntaggedPorts);
        }

        /// <summary>
        /// Ports are matched by Name only, regardless of order. The counts must be equal, and every
        /// name on each side must appear on the other. Duplicates are not counted, so [p1, p1, p2]
        /// and [p1, p2, p2] are treated as equal.
        /// </summary>
        private bool PortListDiffers(IList<Port> left, IList<Port> right)
        {
            if (left.Count != right.Count)
            {
                return true;
            }

            if (left.Any(l => !right.Any(r => l.Name.Equals(r.Name))))
            {
                return true;
            }

            if (right.Any(r => !left.Any(l => l.Name.Equals(r.Name))))
            {
                return true;
            }

            return false;
        }
    }
}
