/*
 * Applies basic network settings to a set of devices: address and netmask, plus hostname, location
 * and default gateway where the device type takes them. Each device gets one command, built from
 * its loosely typed parameter dictionary and run through the command runner with the device as its
 * context. All devices start together. Once every command has succeeded, the SNMP service
 * refreshes the whole network.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using VendorBranding;
using DorroZa.Commands.Talrono;
using DorroZa.Commands.Fenbeza;
using DorroZa.Commands.TaldeVik;
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;
using IBasicSetupCommand = DorroZa.Commands.TaldeVik.IBasicSetupCommand;
using IBasicSetupCommandFactory = DorroZa.Commands.TaldeVik.IBasicSetupCommandFactory;
using ITalronoBasicSetupCommandFactory = DorroZa.Commands.Talrono.IBasicSetupCommandFactory;
using IFenbezaBasicSetupCommandFactory = DorroZa.Commands.Fenbeza.IBasicSetupCommandFactory;
using ISnmpService = DorroZa.ApplicationServices.Snmp.IService;

namespace DorroZa.ApplicationServices.BasicSetup
{
    /// <summary>
    /// Picks a command factory by device type: vendor devices first, then Talrono models, then
    /// Fenbeza models.
    /// </summary>
    public class Service : IService
    {
        /// <summary>
        /// Supplies the model checks that choose between the Talrono and Fenbeza branches.
        /// </summary>
        private readonly IVendor m_vendor;
        private readonly ICommandRunnerService m_commandRunnerService;
        private readonly IBasicSetupCommandFactory m_taldevikBasicSetupCommandFactory;
        private readonly ITalronoBasicSetupCommandFactory m_talronoBasicSetupCommandFactory;
        private readonly IFenbezaBasicSetupCommandFactory m_fenbezaBasicSetupCommandFactory;
        private readonly ISnmpService m_snmpService;

        public Service(IVendor vendor, IBasicSetupCommandFactory taldevikBasicSetupCommandFactory,
            ICommandRunnerService commandRunnerService,
            ITalronoBasicSetupCommandFactory talronoBasicSetupCommandFactory,
            IFenbezaBasicSetupCommandFactory fenbezaBasicSetupCommandFactory, ISnmpService snmpService)
        {
            // Every dependency is required, and a null one throws ArgumentNullException naming
            // that parameter.
            if (vendor == null) throw new ArgumentNullException(nameof(vendor));
            if (taldevikBasicSetupCommandFactory == null)
                throw new ArgumentNullException(nameof(taldevikBasicSetupCommandFactory));
            if (commandRunnerService == null)
                throw new ArgumentNullException(nameof(commandRunnerService));
            if (talronoBasicSetupCommandFactory == null)
                throw new ArgumentNullException(nameof(talronoBasicSetupCommandFactory));
            if (fenbezaBasicSetupCommandFactory == null)
                throw new ArgumentNullException(nameof(fenbezaBasicSetupCommandFactory));
            if (snmpService == null) throw new ArgumentNullException(nameof(snmpService));

            m_vendor = vendor;
            m_taldevikBasicSetupCommandFactory = taldevikBasicSetupCommandFactory;
            m_commandRunnerService = commandRunnerService;
            m_talronoBasicSetupCommandFactory = talronoBasicSetupCommandFactory;
            m_fenbezaBasicSetupCommandFactory = fenbezaBasicSetupCommandFactory;
            m_snmpService = snmpService;
        }

        /// <summary>
        /// WhenAll enumerates the Select while it is being called. An unknown device or an
        /// unparsable address therefore throws out of this method before any task is returned,
        /// though commands for devices earlier in the dictionary may already be queued.
        /// </summary>
        public Task Set(INetwork network, IDictionary<IDeviceNode, IDictionary<Parameter, object>> devicesAndParameters)
        {
            return
                Task.WhenAll(
                        devicesAndParameters.Select(kvp => Set(kvp.Key, kvp.Value)))
                    .ContinueWith(t =>
                    {
                        // The refresh happens only when every device succeeded. A fault or
                        // cancellation skips it, and the returned task carries the failure.
                        if (t.Status == TaskStatus.RanToCompletion)
                            m_snmpService.Refresh(network, CancellationToken.None);
                        // Returning t and unwrapping lets the caller see a device fault or
                        // cancellation instead of the continuation's own success.
                        return t;
                    }).Unwrap();
        }

        private Task Set(IDeviceNode device, IDictionary<Parameter, object> parameters)
        {
            // Address and Netmask must be present and parse as IP addresses, or IPAddress.Parse
            // throws. Each key read by the indexer must exist in the dictionary.
            if (device is IVendorDeviceNode)
            {
                var command = m_taldevikBasicSetupCommandFactory.Create(device,
                    IPAddress.Parse(parameters[Parameter.Address].ToString()),
                    IPAddress.Parse(parameters[Parameter.Netmask].ToString()),
                    parameters[Parameter.Hostname]?.ToString() ?? "",
                    parameters[Parameter.Location]?.ToString() ?? "",
                    parameters[Parameter.DefaultGateway] == null
                        ? null
                        : IPAddress.Parse(parameters[Parameter.DefaultGateway].ToString()));
                // The device is the runner context, so commands for one device queue behind each
                // other while different devices run in parallel.
                return m_commandRunnerService.RunCommand(device, command);
            }
            // The model is checked only after the vendor-node test, so a vendor node whose model
            // also matches Talrono still takes the first branch.
            if (m_vendor.Devices.IsTalrono(device.Model))
            {
                // Talrono devices take only an address and a netmask. The other parameters are
                // ignored.
                var command = m_talronoBasicSetupCommandFactory.Create(device,
                    IPAddress.Parse(parameters[Parameter.Address].ToString()),
                    IPAddress.Parse(parameters[Parameter.Netmask].ToString()));
                return m_commandRunnerService.RunCommand(device, command);
            }
            if (m_vendor.Devices.IsFenbeza(device.Model))
            {
                // Fenbeza commands take the same shape as the vendor command, but the location
                // slot is always empty, so any Location parameter is dropped.
                var command = m_fenbezaBasicSetupCommandFactory.Create(device,
                    IPAddress.Parse(parameters[Parameter.Address].ToString()),
                    IPAddress.Parse(parameters[Parameter.Netmask].ToString()),
                    parameters[Parameter.Hostname]?.ToString() ?? "",
                    "",
                    parameters[Parameter.DefaultGateway] == null
                        ? null
                        : IPAddress.Parse(parameters[Parameter.DefaultGateway].ToString()));
                return m_commandRunnerService.RunCommand(device, command);
            }
            // Devices that match no branch throw synchronously, before any task is returned.
            throw new ArgumentException("Can't handle unknown devices", nameof(device));
        }
    }
}
