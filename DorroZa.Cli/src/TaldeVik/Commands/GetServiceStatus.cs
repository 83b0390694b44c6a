/*
 * Fetches the device's VLAN configurations through another command and reports six service states
 * per VLAN id. Execute runs GetVlanConfigurations via Exec and hands the result to Parse, which
 * turns each configuration's interface flags into Running or NotRunning.
 */
using DorroZa.Cli.TaldeVik.Commands.Dto;
using System.Collections.Generic;
using DorroZa.Cli.TaldeVik.Commands.Dto.Vlan;
using System.Linq;

namespace DorroZa.Cli.TaldeVik.Commands
{
    /// <summary>
    /// Maps each VLAN id to the on/off state of its management services.
    /// </summary>
    public class GetServiceStatus : Command<IDictionary<uint, IEnumerable<ServiceStatus>>>
    {
        public override IDictionary<uint, IEnumerable<ServiceStatus>> Execute()
        {
            var allVlansWithDetails = Exec(new GetVlanConfigurations());
            return Parse(allVlansWithDetails);
        }

        /// <summary>
        /// IpConfig is Running only when the interface is a TaldeVik4XInterface with
        /// IsIpConfigEnabled set; any other interface type falls back to false and reports
        /// NotRunning.
        /// </summary>
        private IDictionary<uint, IEnumerable<ServiceStatus>> Parse(DeviceConfiguration deviceConfiguration)
        {
            var result = new Dictionary<uint, IList<ServiceStatus>>();
            // An empty Configurations yields an empty dictionary.
            foreach (var configuration in deviceConfiguration.Configurations)
            {
                // Assigning by index means a repeated VLAN id keeps only the last configuration.
                result[configuration.Vid] = new List<ServiceStatus>()
                {
                    new ServiceStatus(configuration.Interface.IsHttpEnabled ? ServiceMode.Running : ServiceMode.NotRunning, Service.Http),
                    new ServiceStatus(configuration.Interface.IsHttpsEnabled ? ServiceMode.Running : ServiceMode.NotRunning, Service.Https),
                    new ServiceStatus(configuration.Interface.IsSnmpEnabled ? ServiceMode.Running : ServiceMode.NotRunning, Service.Snmp),
                    new ServiceStatus(configuration.Interface.IsTelnetEnabled ? ServiceMode.Running : ServiceMode.NotRunning, Service.Telnet),
                    new ServiceStatus(configuration.Interface.IsSshEnabled ? ServiceMode.Running : ServiceMode.NotRunning, Service.Ssh),
                    new ServiceStatus((configuration.Interface as TaldeVik4XInterface)?.IsIpConfigEnabled ?? false ? ServiceMode.Running : ServiceMode.NotRunning, Service.IpConfig)
                };
            }

            return result.ToDictionary(kvp => kvp.Key, v => v.Value.AsEnumerable());
        }
    }
}
