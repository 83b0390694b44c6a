/*
 * Simulates the factory-reset command. Inside a write transaction, it finds the topology device
 * that has an interface with the referenced IP address and passes that device to the simulator
 * application's reset routine.
 */
using System.IO;
using System.Linq;
using DorroZa.Cli.TaldeVik.Commands;
using DorroZa.Services;

namespace DorroZa.Simulator.SimulatedCommands
{
    [Simulates(typeof(DorroZa.Cli.TaldeVik.Commands.FactoryReset))]
    public class FactoryReset : ISimulatedCommand
    {
        public void Execute(
            ISimulatorApplication simulatorApplication, IDeviceReference deviceReference)
        {
            using (simulatorApplication.BeginWriteTransaction())
            {
                var device =
                    simulatorApplication.Topology.Devices.FirstOrDefault(d =>
                        d.Interfaces.Any(i =>
                            i.Address != null &&
                            Equals(i.Address.IpAddress, deviceReference.IpAddress)));

                // The search skips interfaces with no address. If nothing matches, an IOException
                // is thrown before any reset, so the topology stays unchanged.
                if (device == null)
                {
                    throw new IOException(
                        $"No device with IP address {deviceReference.IpAddress} found.");
                }

                simulatorApplication.FactoryResetDevice(device);
            }
        }
    }
}
