/*
 * Simulates reading a device's SNMP settings by returning one fixed configuration for every device
 * reference. It does not read or lock the simulated topology.
 */
using System.Net;
using DorroZa.Cli.TaldeVik.Commands;
using DorroZa.Cli.TaldeVik.Commands.Dto;
using DorroZa.Services;

namespace DorroZa.Simulator.SimulatedCommands
{
    [Simulates(typeof(DorroZa.Cli.TaldeVik.Commands.GetSnmpConfiguration))]
    public class GetSnmpConfiguration : ISimulatedCommand<SnmpConfiguration>
    {
        public SnmpConfiguration Execute(
            ISimulatorApplication simulatorApplication, IDeviceReference deviceReference)
        {
            // A new object is built on each call, so a caller can change the result without
            // affecting later calls.
            return new SnmpConfiguration
            {
                ReadOnlyCommunity = "public",
                ReadWriteCommunity = null,
                TrapCommunity = "trap",
                TrapHost1 = IPAddress.Parse("198.18.1.200")
            };
        }
    }
}
