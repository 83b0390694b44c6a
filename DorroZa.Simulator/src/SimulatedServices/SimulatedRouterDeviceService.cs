/*
 * Reads and writes the OSPF and RIP settings of a simulated device, converting between the
 * simulator's model types and the service-layer RouterSettings. GetSettings and SetSettings both
 * locate the device by any interface whose address matches the reference's IP, throw IOException
 * if none does, and then work only on interfaces attached to the device's VLANs. Reads run inside
 * a read transaction and writes inside a write transaction on the simulator application.
 * ToServiceObject and FromServiceObject are mirror conversions of the three authentication kinds,
 * so settings read here can be written back.
 */
using System;
using System.Linq;
using System.Threading;
using DorroZa.Common;
using DorroZa.Services;
using DorroZa.Services.TaldeVik.Security.Hardening.Routing;
using DorroZa.Simulator.Models;

namespace DorroZa.Simulator.SimulatedServices
{
    public class SimulatedRouterDeviceService : IRouterDeviceService
    {
        private readonly ISimulatorApplication m_simulatorApplication;


        public SimulatedRouterDeviceService(ISimulatorApplication simulatorApplication)
        {
            m_simulatorApplication = simulatorApplication;
        }

        public RouterSettings GetSettings(IDeviceReference deviceReference, CancellationToken cancellationToken)
        {
            using (m_simulatorApplication.BeginReadTransaction())
            {
                // The null check skips interfaces without an address; if several devices share the
                // IP, FirstOrDefault takes the first in topology order.
                var device = m_simulatorApplication.Topology
                    .Devices
                    .FirstOrDefault(d => d.Interfaces.Any(i => i.Address != null && Equals(i.Address.IpAddress, deviceReference.IpAddress)));

                if (device == null)
                {
                    throw new System.IO.IOException($"No device with IP address {deviceReference.IpAddress} found.");
                }

                // Routing settings are read only from interfaces attached to VLANs; VLANs with no
                // interface are dropped.
                var vlanInterfaces = device.Vlans.Where(v => v.Interface != null).Select(v => v.Interface).ToArray();

                // A protocol counts as enabled when at least one VLAN interface has non-null
                // settings for it; null settings mean the protocol is off on that interface.
                var isOspfEnabledOnAnyInterface = vlanInterfaces.Any(i => i.OspfSettings != null);
                var isRipEnabledOnAnyInterface = vlanInterfaces.Any(i => i.RipSettings != null);

                // Each dictionary is keyed by interface name, so two VLAN interfaces with the same
                // name make ToDictionary throw ArgumentException; interfaces without settings for
                // a protocol are absent from that protocol's dictionary.
                return new RouterSettings
                {
                    OspfSettings =
                    new DorroZa.Services.TaldeVik.Security.Hardening.Routing.OspfSettings
                    {
                        IsEnabled = isOspfEnabledOnAnyInterface,
                        AuthSettingsPerInterface = vlanInterfaces.Where(i => i.OspfSettings != null).ToDictionary(i => i.Name, i => ToServiceObject(i.OspfSettings.RouterAuthentication))
                    },
                    RipSettings =
                     new DorroZa.Services.TaldeVik.Security.Hardening.Routing.RipSettings
                     {
                         IsEnabled = isRipEnabledOnAnyInterface,
                         AuthSettingsPerInterface = vlanInterfaces.Where(i => i.RipSettings != null).ToDictionary(i => i.Name, i => ToServiceObject(i.RipSettings.RouterAuthentication))
                     }
                };
            }
        }

        /// <summary>
        /// A null value does not match either type pattern and falls to the default branch, where
        /// the cast yields null and reading Key throws NullReferenceException; any other subclass
        /// throws InvalidCastException.
        /// </summary>
        private DorroZa.Services.TaldeVik.Security.Hardening.Routing.RouterAuthentication ToServiceObject(Models.RouterAuthentication settings)
        {
            switch (settings)
            {
                case Models.NoRouterAthentication _:
                    return new DorroZa.Services.TaldeVik.Security.Hardening.Routing.NoRouterAthentication();
                case Models.PlainTextRouterAuthentication pt:
                    return new DorroZa.Services.TaldeVik.Security.Hardening.Routing.PlainTextRouterAuthentication
                    {
                        Secret = pt.Secret
                    };
                default:
                    var md5 = (Models.Md5RouterAuthentication)settings;
                    return new DorroZa.Services.TaldeVik.Security.Hardening.Routing.Md5RouterAuthentication
                    {
                        Key = md5.Key,
                        KeyId = md5.KeyId
                    };
            }
        }

        public void SetSettings(IDeviceReference deviceReference, CancellationToken cancellationToken, RouterSettings routerSettings)
        {
            using (m_simulatorApplication.BeginWriteTransaction())
            {
                var device = m_simulatorApplication.Topology
                    .Devices
                    .FirstOrDefault(d => d.Interfaces.Any(i => i.Address != null && Equals(i.Address.IpAddress, deviceReference.IpAddress)));

                if (device == null)
                {
                    throw new System.IO.IOException($"No device with IP address {deviceReference.IpAddress} found.");
                }

                var vlanInterfaces = device.Vlans.Where(v => v.Interface != null).Select(v => v.Interface).ToArray();

                // When a protocol is enabled, only the interfaces named in its dictionary are
                // updated and the rest keep their settings. For example, OSPF on vlan1 and vlan2
                // with a dictionary holding only vlan2 leaves vlan1's OSPF as it was.
                if (routerSettings.OspfSettings.IsEnabled)
                {
                    foreach (var ifName in routerSettings.OspfSettings.AuthSettingsPerInterface.Keys)
                    {
                        // Single throws if no VLAN interface, or more than one, has the name given
                        // in the settings.
                        var @interface = vlanInterfaces.Single(i => i.Name == ifName);
                        @interface.OspfSettings = new Models.OspfSettings
                        {
                            RouterAuthentication = FromServiceObject(routerSettings.OspfSettings.AuthSettingsPerInterface[ifName])
                        };
                    }
                }
                else
                {
                    // Disabling clears the protocol on every VLAN interface, which is what makes
                    // GetSettings then report it as off.
                    foreach (var @if in vlanInterfaces)
                    {
                        @if.OspfSettings = null;
                    }
                }


                // RIP follows the same rules as OSPF above, independently of it.
                if (routerSettings.RipSettings.IsEnabled)
                {
                    foreach (var ifName in routerSettings.RipSettings.AuthSettingsPerInterface.Keys)
                    {
                        var @interface = vlanInterfaces.Single(i => i.Name == ifName);
                        @interface.RipSettings = new Models.RipSettings
                        {
                            RouterAuthentication = FromServiceObject(routerSettings.RipSettings.AuthSettingsPerInterface[ifName])
                        };
                    }
                }
                else
                {
                    foreach (var @if in vlanInterfaces)
                    {
                        @if.RipSettings = null;
                    }
                }
            }
        }

        /// <summary>
        /// Mirror of ToServiceObject; the same default-branch cast applies, so null or an unknown
        /// authentication type throws.
        /// </summary>
        private Models.RouterAuthentication FromServiceObject(DorroZa.Services.TaldeVik.Security.Hardening.Routing.RouterAuthentication settings)
        {
            switch (settings)
            {
                case DorroZa.Services.TaldeVik.Security.Hardening.Routing.NoRouterAthentication _:
                    return new Models.NoRouterAthentication();
                case DorroZa.Services.TaldeVik.Security.Hardening.Routing.PlainTextRouterAuthentication pt:
                    return new Models.PlainTextRouterAuthentication
                    {
                        Secret = pt.Secret
                    };
                default:
                    var md5 = (DorroZa.Services.TaldeVik.Security.Hardening.Routing.Md5RouterAuthentication)settings;
                    return new Models.Md5RouterAuthentication
                    {
                        Key = md5.Key,
                        KeyId = md5.KeyId
                    };
            }
        }
    }
}
