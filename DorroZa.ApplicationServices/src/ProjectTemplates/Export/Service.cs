/*
 * Builds a project template from a project's physical network. It first validates the project,
 * then fetches every vendor device's running configuration at the same time through the config
 * service, and finally maps nodes and connections to template models. GetProjectErrors holds the
 * validation rules, and CanMakeTemplate reuses it, so both give the same verdict. A
 * device-to-template dictionary is filled while devices are converted and then read when
 * connections are converted, so devices must be converted first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using VendorBranding;
using DorroZa.Common;
using DorroZa.Models;
using DorroZa.Models.Extensions;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Models.ProjectTemplates;
using IDeviceDescription = DorroZa.Models.ProjectTemplates.IDeviceDescription;
using DeviceDescription = DorroZa.Models.ProjectTemplates.DeviceDescription;
using Connection = DorroZa.Models.ProjectTemplates.Connection;
using DorroZaConnection = DorroZa.Models.ProjectTemplates.DorroZaConnection;
using IDorroZaConnection = DorroZa.Models.PhysicalNetwork.IDorroZaConnection;

namespace DorroZa.ApplicationServices.ProjectTemplates.Export
{
    /// <summary>
    /// Provides a service for exporting projects as project templates.
    /// </summary>
    public class Service : IService
    {
        #region Private Fields

        /// <summary>
        /// Supplies only the vendor name used in the validation message that rejects non-vendor
        /// switches.
        /// </summary>
        private readonly IVendor m_vendor;
        /// <summary>
        /// Returns each device's running configuration as bytes, one asynchronous request per
        /// device.
        /// </summary>
        private readonly DorroZa.Services.Config.IService m_configService;
        /// <summary>
        /// Turns a vendor device node into the reference the config service takes.
        /// </summary>
        private readonly IDeviceReferenceFactory m_deviceReferenceFactory;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates an instance of the <see cref="Service"/> class.
        /// </summary>
        /// <param name="vendor"></param>
        /// <param name="configService"></param>
        /// <param name="deviceReferenceFactory"></param>
        public Service(IVendor vendor, DorroZa.Services.Config.IService configService, IDeviceReferenceFactory deviceReferenceFactory)
        {
            if (vendor == null) throw new ArgumentNullException("vendor");
            if (configService == null) throw new ArgumentNullException("configService");
            if (deviceReferenceFactory == null) throw new ArgumentNullException("deviceReferenceFactory");

            m_vendor = vendor;
            m_configService = configService;
            m_deviceReferenceFactory = deviceReferenceFactory;
        }
        #endregion

        #region IService
        /// <summary>
        /// Takes a <paramref name="project"/> and creates a new project template from it.
        /// </summary>
        /// <param name="project">The project to create the template from.</param>
        /// <param name="screenShotSource">The screenshot source to get a screenshot from.</param>
        /// <param name="token">Cancellation token allows cancellation of task.</param>
        /// <returns>The project template that was created from the project.</returns>
        /// <exception cref="ArgumentException">project is not a valid project.</exception>
        /// <exception cref="OperationCanceledException">Cancellation of task.</exception>
        /// <exception cref="IOException">An I/O error.</exception>
        public Task<IProjectTemplate> MakeTemplateAsync(IProject project, ITopologyScreenShotSource screenShotSource, CancellationToken token)
        {
            // All work, including validation, runs on a pool thread, so an invalid project shows
            // up as a faulted task carrying ArgumentException rather than a synchronous throw. A
            // token cancelled before start cancels the task without running it.
            return Task.Run(() =>
            {
                // A non-null message aborts before any device is contacted for its configuration.
                var errors = GetProjectErrors(project);
                if (errors != null)
                    throw new ArgumentException(errors, "project");
                var deviceNodes = project.PhysicalNetwork.Nodes.OfType<IVendorDeviceNode>().ToArray();
                var deviceConnections = project.PhysicalNetwork.Connections.ToArray();
                // Unknown devices enter the template only as their IP addresses.
                var unknownNodes = project.PhysicalNetwork.Nodes.OfType<IUnknownDeviceNode>().Select(d => d.IPAddress).ToArray();
                // Returns only after every configuration task has completed, so each task in the
                // map is finished.
                var deviceConfigurations = GetDeviceConfigurations(token, deviceNodes);
                // Written by the device conversion and read by both connection conversions; it
                // must be complete before connections are mapped.
                var templateDeviceMapping = new Dictionary<IVendorDeviceNode, Device>();
                // ToArray forces the lazy Select to run now; without it the mapping would still be
                // empty when the connection conversions look devices up.
                var devices = deviceNodes.Select(d => ToTemplateModel(d, deviceConfigurations[d], templateDeviceMapping)).ToArray();
                // Only aggregate connections with vendor nodes at both ends are kept, which keeps
                // the casts in the converter valid. Each port link becomes one template
                // Connection, so an aggregate with two links yields two entries.
                var templateConnections = deviceConnections.OfType<IAggregatePortConnection>().Where(c => c.Target is IVendorDeviceNode && c.Source is IVendorDeviceNode).SelectMany(c => ToTemplateModel(c, templateDeviceMapping)).ToArray();
                // Single is safe to rely on only because validation guarantees at least one
                // DorroZa connection; more than one DorroZa node or connection still throws
                // here.
                var dorroZaNode = project.PhysicalNetwork.Nodes.OfType<IDorroZaNode>().Single();
                // The DorroZa connection's target must be a vendor node already in the mapping, or
                // the cast or lookup throws.
                var dorroZaConnection = ToTemplateModel(deviceConnections.OfType<IDorroZaConnection>().Single(), templateDeviceMapping);
                // The casts truncate the coordinates toward zero, so 12.9 becomes 12. The
                // screenshot is taken last, on the background thread.
                return (IProjectTemplate)new ProjectTemplate(devices, templateConnections, dorroZaConnection, new Point((int)dorroZaNode.Position.X, (int)dorroZaNode.Position.Y), screenShotSource.TakeScreenShot(), unknownNodes);
            }, token);
        }

        /// <summary>
        /// Gets whether a project can be made into a template.
        /// </summary>
        /// <param name="project">The project to create the template from.</param>
        /// <returns>True if the project can be made into a template; otherwise false.</returns>
        public bool CanMakeTemplate(IProject project)
        {
            return this.GetProjectErrors(project) == null;
        }

        /// <summary>
        /// Gets a string with project errors if any exist.
        /// </summary>
        /// <param name="project">The project that should be validated to see if it can be made into a template.</param>
        /// <returns>Project errors or null if no errors exist.</returns>
        public string GetProjectErrors(IProject project)
        {
            // Checks run in this order and the first failure is returned, so a project with
            // several problems reports only one. An IP conflict is reported before a missing
            // switch.
            if (project.PhysicalNetwork.Nodes.OfType<IVendorDeviceNode>().Any(n => n.IpConflict))
                return "There is an IP conflict, cannot continue.";
            // Evaluated lazily and only queried after the switch-count check.
            var oemNodes = project.PhysicalNetwork.Nodes.OfType<IOemDeviceNode>();
            if (!project.PhysicalNetwork.Nodes.OfType<IVendorDeviceNode>().Any())
                return "At least one switch must be present.";
            if (oemNodes.Any())
                return String.Format("All switches must be {0} devices, cannot continue.", m_vendor.VendorName);
            if (!project.PhysicalNetwork.Connections.OfType<IDorroZaConnection>().Any())
            {
                return "DorroZa connection is missing, cannot continue.";
            }
            // A vendor node whose Connections collection is empty fails here.
            if (project.PhysicalNetwork.Nodes.OfType<IVendorDeviceNode>().Any(n => !n.Connections.Any()))
                return "All nodes must have connections, cannot continue.";
            var minimumSupportedTaldeVikVersion = "4.15.0";
            // A device fails when Fullfills returns false against the parsed minimum; the string
            // is parsed again for each device tested.
            if (project.PhysicalNetwork.Nodes.OfType<IVendorDeviceNode>().Any(device => !device.FirmwareVersion.Fullfills(DorroZa.Common.Version.Parse(minimumSupportedTaldeVikVersion))))
            {
                return String.Format("All devices must have atleast firmware version {0}", minimumSupportedTaldeVikVersion);
            }
            // Flattens aggregate connections into their individual port links and keeps only those
            // on DSL cable.
            var dslConnections = project.PhysicalNetwork.Connections.
                                OfType<IAggregatePortConnection>().SelectMany(c => c.PortConnections).
                                Where(c => c.PhysicalLayer == PhysicalLayer.DslCable);
            foreach (var connection in dslConnections)
            {
                // A location is appended as "@" plus the location only when one is set, and
                // otherwise adds nothing to the message.
                var sourceDeviceLocation = !string.IsNullOrEmpty(connection.SourcePort.Device.Location)
                                           ? string.Format("@{0}", connection.SourcePort.Device.Location) : "";
                var targetDeviceLocation = !string.IsNullOrEmpty(connection.TargetPort.Device.Location)
                                           ? string.Format("@{0}", connection.TargetPort.Device.Location) : "";
                // A DSL link is rejected when both ends use the same port number, for example port
                // 1 to port 1. Only the first such link is reported.
                if (connection.SourcePort.PortNumber == connection.TargetPort.PortNumber)
                    return string.Format("The DSL link between {0}{1} ({2}) ", connection.SourcePort.Device.Hostname, sourceDeviceLocation, connection.SourcePort.Device.IPAddress)
                         + string.Format("and {0}{1} ({2}) ", connection.TargetPort.Device.Hostname, targetDeviceLocation, connection.TargetPort.Device.IPAddress)
                         + string.Format("cannot be connected from {0} to {1}, must be connected from DSL 1 to DSL 2",connection.SourcePort.Name, connection.TargetPort.Name);
            }
            // Null means every check passed; CanMakeTemplate treats exactly this as success.
            return null;
        }
        #endregion

        private Device ToTemplateModel(IVendorDeviceNode device, Task<byte[]> configuration, IDictionary<IVendorDeviceNode, Device> deviceMapping)
        {
            // Result does not block here because GetDeviceConfigurations already waited for every
            // task.
            var templateDevice = new Device(device.IPAddress, device.FirmwareVersion, configuration.Result, MakeDeviceDescription(device), MakePosition(device));
            // Duplicate nodes cannot reach Add, because ToDictionary in GetDeviceConfigurations
            // would already have thrown on them.
            deviceMapping.Add(device, templateDevice);
            return templateDevice;
        }

        private IPoint MakePosition(IVendorDeviceNode device)
        {
            return new Point((int)device.Position.X, (int)device.Position.Y);
        }

        private IDeviceDescription MakeDeviceDescription(IVendorDeviceNode device)
        {
            return new DeviceDescription(device.Model, device.Family, device.Location, device.Hostname);
        }

        private IEnumerable<Connection> ToTemplateModel(IAggregatePortConnection connection, IDictionary<IVendorDeviceNode, Device> deviceMapping)
        {
            // The casts hold because the caller keeps only connections between vendor nodes; each
            // port name is converted to TypedSinglePortName.
            return connection.PortConnections.Select(
                portConnection =>
                new Connection(
                    deviceMapping[(IVendorDeviceNode)connection.Source],
                    deviceMapping[(IVendorDeviceNode)connection.Target],
                    (TypedSinglePortName)portConnection.SourcePort.Name,
                    (TypedSinglePortName)portConnection.TargetPort.Name));
        }

        private DorroZaConnection ToTemplateModel(IDorroZaConnection connection, IDictionary<IVendorDeviceNode, Device> deviceMapping)
        {
            // Only the target end is recorded, as a template device plus the port on that device.
            return new DorroZaConnection(deviceMapping[(IVendorDeviceNode)connection.Target], (TypedSinglePortName)connection.DevicePort.Name);
        }

        private Dictionary<IVendorDeviceNode, Task<byte[]>> GetDeviceConfigurations(CancellationToken token, IVendorDeviceNode[] devices)
        {
            // All requests are started before any is awaited, so devices are queried concurrently;
            // a duplicate node makes ToDictionary throw.
            var deviceConfigurations = devices.ToDictionary(device => device, device => m_configService.GetRunningConfigurationAsync(m_deviceReferenceFactory.Create(device), token));
            try
            {
                // Wait with the token throws OperationCanceledException on cancellation; below,
                // a cancelled token is rethrown as such rather than reported as an IOException.
                Task.WhenAll(deviceConfigurations.Values).Wait(token);
                return deviceConfigurations;
            }
            catch (Exception)
            {
                // When the failure came from cancellation, OperationCanceledException propagates
                // instead of the IOException built below.
                token.ThrowIfCancellationRequested();
                var message = new StringBuilder();
                message.AppendLine("Following devices failed delivering running configuration:");
                foreach (var device in deviceConfigurations)
                {
                    // Only faulted tasks have Exception set, so the message lists just the failing
                    // devices, each with its IP address.
                    if (device.Value.Exception != null)
                    {
                        message.AppendLine(String.Format("  * {0}: {1}", device.Key.IPAddress, device.Value.Exception.UnpackSingleAggregatedOrSelf().Message));
                    }
                }
                // Reported as IOException, the exception MakeTemplateAsync documents for I/O
                // errors.
                throw new IOException(message.ToString());
            }
        }
    }
}
