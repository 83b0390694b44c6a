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

        private IDictionary<uint, IEnumerable<ServiceStatus>> Parse(DeviceConfiguration deviceConfiguration)
        {
            var result = new Dictionary<uint, IList<ServiceStatus>>();
            foreach (var configuration in deviceConfiguration.Configurations)
            {
                // Assigning by index means a repeated VLAN id keeps only the last configuration.
                result[configuration.Vid] = new List<ServiceStatus>()
                {
                    new ServiceStatus(configuration.Interface.IsHttpEnabled ? ServiceMode.Active : ServiceMode.Inactive, Service.Http),
                    new ServiceStatus(configuration.Interface.IsHttpsEnabled ? ServiceMode.Active : ServiceMode.Inactive, Service.Https),
                    new ServiceStatus(configuration.Interface.IsSnmpEnabled ? ServiceMode.Active : ServiceMode.Inactive, Service.Snmp),
                    new ServiceStatus(configuration.Interface.IsTelnetEnabled ? ServiceMode.Active : ServiceMode.Inactive, Service.Telnet),
                    new ServiceStatus(configuration.Interface.IsSshEnabled ? ServiceMode.Active : ServiceMode.Inactive, Service.Ssh),
                    new ServiceStatus((configuration.Interface as TaldeVik4XInterface)?.IsIpConfigEnabled ?? false ? ServiceMode.Active : ServiceMode.Inactive, Service.IpConfig)
                };
            }

            return result.ToDictionary(kvp => kvp.Key, v => v.Value.AsEnumerable());
        }
    }
}
