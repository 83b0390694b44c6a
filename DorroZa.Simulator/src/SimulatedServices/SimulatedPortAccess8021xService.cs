/*
 * Produces 802.1X port-access settings for a simulated device. GetSettings combines a fixed set of
 * RADIUS servers and one server group with per-VLAN settings. The per-VLAN settings come from the
 * device's VLANs and ports, all read under a read transaction.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DorroZa.Services;
using DorroZa.Services.TaldeVik.Security.PortAccess8021x;
using DorroZa.Simulator.Models;

namespace DorroZa.Simulator.SimulatedServices
{
    public class SimulatedPortAccess8021xService
        : DorroZa.Services.TaldeVik.Security.PortAccess8021x.IService
    {
        private readonly ISimulatorApplication m_simulatorApplication;

        public SimulatedPortAccess8021xService(ISimulatorApplication simulatorApplication)
        {
            m_simulatorApplication = simulatorApplication;
        }

        public Settings GetSettings(IDeviceReference deviceReference, CancellationToken cancellationToken)
        {
            using (m_simulatorApplication.BeginReadTransaction())
            {
                // The server group below gets this same list instance, so the server list and the
                // group refer to one collection.
                List<RadiusServer> radiusServers = new List<RadiusServer>();
                radiusServers.Add(new RadiusServer
                {
                    Id = 1,
                    Description = "AD server",
                    Address = "8.8.8.8",
                    Port = 1812,
                    Password = "password",
                    UseForAuthentication = false
                });
                radiusServers.Add(new RadiusServer
                {
                    Id = 2,
                    Description = "AD server (2)",
                    Address = "8.8.8.9",
                    Port = 1812,
                    Password = "password",
                    UseForAuthentication = false
                });

                // Unlike the lookups in the other simulated services, Single throws
                // InvalidOperationException rather than IOException. It does so when no device, or
                // more than one, has an interface at the requested IP.
                var thisDevice = m_simulatorApplication.Topology.Devices.Single(d => d.Interfaces.Any(i => i.Address != null && object.Equals(i.Address.IpAddress, deviceReference.IpAddress)));

                Settings settings = new Settings
                {
                    RadiusSettings = new RadiusSettings
                    {
                        RadiusServers = radiusServers,
                        RadiusServerGroups =
                            new List<RadiusServerGroup>
                            {
                                new RadiusServerGroup
                                {
                                    Id = 1,
                                    Description = "AD servers",
                                    UseForAuthentication = true,
                                    Servers = radiusServers
                                }
                            }
                    },
                    VlanSettings =
                        thisDevice.Vlans
                        .ToDictionary(
                            vlan => vlan.Vid,
                            vlan =>
                            new VlanSettings
                            {
                                Is8021xEnabled = true,
                                ExclusionPorts =
                                    thisDevice.Ports.Select(
                                        p => new DorroZa.Services.TaldeVik.Security.PortAccess8021x.Port
                                        {
                                            PortName = (DorroZa.Common.SingleTaldeVikPortName)p.PortName,
                                            IsExcluded = false,
                                            IsAvailable = vlan.PortConfigurations.Any(pc => pc.Port.Id == p.Id && pc.Mode == VlanPortConfiguration.PortMode.Untagged)
                                        }
                                    )
                                    .ToList()
                            }
                        )
                };

                return settings;
            }
        }

        public void SetSettings(IDeviceReference deviceReference, CancellationToken cancellationToken, Settings settings)
        {
        }
    }
}
