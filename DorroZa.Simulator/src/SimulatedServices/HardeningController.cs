/*
 * Changes and inspects simulated devices to act like a hardening controller. Each public method
 * first finds the device whose interfaces carry the referenced IP address and throws IOException
 * when none matches. DisableProtocols and SetPassword work inside a write transaction from the
 * shared simulator application, and ScanDevice uses a read transaction. The scan reports the same
 * conditions the other two methods clear, so disabling all four protocols and setting any password
 * other than the default yields an empty vulnerability list.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Threading;
using DorroZa.Services;
using DorroZa.Services.TaldeVik.Security;
using DorroZa.Services.TaldeVik.Security.Hardening.Management;
using DorroZa.Simulator.Models;
using Device = DorroZa.Simulator.Models.Device;
using DeviceInterface = DorroZa.Simulator.Models.DeviceInterface;

namespace DorroZa.Simulator.SimulatedServices
{
    /// <summary>
    /// Provides functionality to use a hardening controller to harden <see cref="Device"/>s in a
    /// simulated network topology.
    /// </summary>
    public class HardeningController
    {
        /// <summary>
        /// The shared simulator whose topology and transactions back every operation. It is set
        /// once in the constructor and is never null.
        /// </summary>
        private readonly ISimulatorApplication m_simulatorApplication;

        /// <summary>
        /// Creates a new simulated hardening controller with reference to the specified simulator
        /// application able to modify the simulated network topology.
        /// </summary>
        public HardeningController(ISimulatorApplication simulatorApplication)
        {
            if (simulatorApplication == null)
            {
                throw new ArgumentNullException(nameof(simulatorApplication));
            }

            m_simulatorApplication = simulatorApplication;
        }

        /// <summary>
        /// Turns off each listed protocol on the matched device. Duplicate entries repeat the same
        /// assignment, values the switch does not handle are ignored, and an empty sequence changes
        /// nothing. For example, [Http, Telnet] clears IsHttpEnabled and IsTelnetEnabled on every
        /// interface, including interfaces with no address.
        /// </summary>
        public void DisableProtocols(IDeviceReference deviceReference,
            IEnumerable<InsecureProtocol> insecureProtocols, CancellationToken cancellationToken)
        {
            using (m_simulatorApplication.BeginWriteTransaction())
            {
                var device =
                    m_simulatorApplication.Topology.Devices.FirstOrDefault(d =>
                        d.Interfaces.Any(i =>
                            i.Address != null &&
                            Equals(i.Address.IpAddress, deviceReference.IpAddress)));

                if (device == null)
                {
                    throw new IOException();
                }

                foreach (var p in insecureProtocols)
                {
                    switch (p)
                    {
                        case InsecureProtocol.Snmp:
                            // A device with no SNMP settings has nothing to clear. Setting the
                            // read-write community to an empty string makes ScanDevice's
                            // IsNullOrEmpty check stop reporting DefaultSnmpCommunity.
                            if (device.Snmp != null)
                            {
                                device.Snmp.ReadWriteCommunity = "";
                            }
                            break;

                        case InsecureProtocol.Http:
                            foreach (var i in device.Interfaces)
                            {
                                i.IsHttpEnabled = false;
                            }
                            break;

                        case InsecureProtocol.IpConfig:
                            foreach (var i in device.Interfaces)
                            {
                                i.IsIpConfigEnabled = false;
                            }
                            break;

                        case InsecureProtocol.Telnet:
                            foreach (var i in device.Interfaces)
                            {
                                i.IsTelnetEnabled = false;
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Stores the given password as the device's admin password without any checks. ScanDevice
        /// flags DefaultPassword only while the password equals the literal it compares against.
        /// </summary>
        public void SetPassword(IDeviceReference deviceReference, string password,
            CancellationToken cancellationToken)
        {
            using (m_simulatorApplication.BeginWriteTransaction())
            {
                var device =
                    m_simulatorApplication.Topology.Devices.FirstOrDefault(d =>
                        d.Interfaces.Any(i =>
                            i.Address != null &&
                            Equals(i.Address.IpAddress, deviceReference.IpAddress)));

                if (device == null)
                {
                    throw new IOException();
                }

                device.AdminPassword = password;
            }
        }

        /// <summary>
        /// Builds the vulnerability list in a fixed order: password, HTTP, Telnet, ipconfig, then
        /// SNMP. It runs under a read transaction, so the topology is not changed. A protocol
        /// counts as enabled if any one interface has it on.
        /// </summary>
        public DeviceVulnerabilityBase ScanDevice(IDeviceReference deviceReference,
            CancellationToken cancellationToken)
        {
            using (m_simulatorApplication.BeginReadTransaction())
            {
                var device =
                    m_simulatorApplication.Topology.Devices.FirstOrDefault(d =>
                        d.Interfaces.Any(i =>
                            i.Address != null &&
                            Equals(i.Address.IpAddress, deviceReference.IpAddress)));

                if (device == null)
                {
                    throw new IOException();
                }

                var vulnerabilities = new List<Vulnerability>();

                //default password
                if (device.AdminPassword == "velnotix")
                {
                    vulnerabilities.Add(Vulnerability.DefaultPassword);
                }

                //HTTP
                if (device.Interfaces.Any(i => i.IsHttpEnabled))
                {
                    vulnerabilities.Add(Vulnerability.Http);
                }

                //telnet
                if (device.Interfaces.Any(i => i.IsTelnetEnabled))
                {
                    vulnerabilities.Add(Vulnerability.Telnet);
                }

                //ipconfig
                if (device.Interfaces.Any(i => i.IsIpConfigEnabled))
                {
                    vulnerabilities.Add(Vulnerability.IpConfig);
                }

                //default SNMP community
                if (!string.IsNullOrEmpty(device.Snmp?.ReadWriteCommunity))
                {
                    vulnerabilities.Add(Vulnerability.DefaultSnmpCommunity);
                }

                // Pairs the caller's device reference with the list, which is empty when no check
                // matched.
                return new DeviceVulnerability(deviceReference,
                    vulnerabilities);
            }
        }
    }
}
