/*
 * Builds a deployment report for the open project: a snapshot of its devices and port connections,
 * then live SNMP and VLAN settings queried from each vendor device. Execute reads the project
 * model only inside UI-thread synchronizer calls, then starts two long-running queries per vendor
 * device on the default scheduler. Continuations write results or error text into the shared
 * Device objects, so one device failing does not stop the report. The VLAN port lists are
 * shortened by OptimizePorts, which merges runs of consecutive TaldeVik ports into ranges. The
 * finished data is handed to Result for rendering.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DevExpress.DataAccess.ObjectBinding;
using DevExpress.XtraReports.UI;
using DorroZa.ApplicationServices;
using DorroZa.Cli.TaldeVik.Commands;
using DorroZa.Cli.TaldeVik.Commands.Dto;
using DorroZa.Cli.TaldeVik.Commands.Dto.Vlan;
using DorroZa.Common;
using DorroZa.Models.Extensions;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Reports.Common.DeploymentReport.Dto;
using DorroZa.Reports.Common.DeploymentReport.Dx;
using DorroZa.Services;
using DorroZa.Services.Cli;
using DeviceReference = DorroZa.Reports.Common.DeploymentReport.Dto.DeviceReference;
using Connection = DorroZa.Reports.Common.DeploymentReport.Dto.Connection;
using Port = DorroZa.Cli.TaldeVik.Commands.Dto.Port;

namespace DorroZa.Reports.Common.DeploymentReport
{
    public class Engine : IReportEngine
    {
        private readonly IGlobalState m_globalState;
        private readonly ITimeProvider m_timeProvider;
        private readonly IInterpreterService m_interpreterService;
        private readonly IUIThreadSynchronizer m_uiThreadSynchronizer;
        private readonly IEngineServices m_engineServices;
        private readonly IDeviceReferenceFactory m_deviceReferenceFactory;

        /// <summary>
        /// Every dependency is required; a null argument throws ArgumentNullException before any
        /// field is set.
        /// </summary>
        public Engine(IGlobalState globalState, ITimeProvider timeProvider, IInterpreterService interpreterService, IUIThreadSynchronizer uiThreadSynchronizer, IEngineServices engineServices, IDeviceReferenceFactory deviceReferenceFactory)
        {
            if (globalState == null)
                throw new ArgumentNullException(nameof(globalState));
            if (timeProvider == null)
                throw new ArgumentNullException(nameof(timeProvider));
            if (interpreterService == null)
                throw new ArgumentNullException(nameof(interpreterService));
            if (uiThreadSynchronizer == null)
                throw new ArgumentNullException(nameof(uiThreadSynchronizer));
            if (engineServices == null)
                throw new ArgumentNullException(nameof(engineServices));
            if (deviceReferenceFactory == null)
                throw new ArgumentNullException(nameof(deviceReferenceFactory));
            this.m_globalState = globalState;
            this.m_timeProvider = timeProvider;
            this.m_interpreterService = interpreterService;
            this.m_uiThreadSynchronizer = uiThreadSynchronizer;
            this.m_engineServices = engineServices;
            this.m_deviceReferenceFactory = deviceReferenceFactory;
        }

        /// <summary>
        /// The callback receives progress text before each phase. Cancelling the token ends the
        /// wait with OperationCanceledException instead of returning a partial report.
        /// </summary>
        public IReportResult Execute(Action<string> callback, CancellationToken cancellationToken)
        {
            // An empty project is rejected up front, so the report always has at least one node.
            if (this.m_uiThreadSynchronizer.Call<int>((Func<int>)(() => this.m_globalState.CurrentlyOpenProject.PhysicalNetwork.NodeCount), false) < 1)
                throw new ReportGenerationException("No devices have been deployed.");
            callback.Invoke("Building object model.");
            // Both locals are filled inside the UI-thread lambda and only read by the query tasks
            // after that call returns.
            Dto.Report report = null;
            Dictionary<Device, IDeviceReference> modelDeviceReferences = new Dictionary<Device, IDeviceReference>();
            // The whole snapshot is taken in one UI-thread call, so devices and connections come
            // from the same state of the project.
            this.m_uiThreadSynchronizer.Call((Action)(() =>
            {
                report = new Dto.Report()
                {
                    Header = {
            Generated = this.m_timeProvider.Now,
            ProjectName = this.m_globalState.CurrentlyOpenProject.Name ?? ""
          },
                    TopologyImage = this.m_engineServices.GetTopologyImage()
                };
                foreach (IDeviceNode deviceNode in this.m_globalState.CurrentlyOpenProject.PhysicalNetwork.Nodes.OfType<IDeviceNode>())
                {
                    Device device = new Device()
                    {
                        ChassisId = deviceNode.ChassisId?.Value ?? "",
                        SerialNumber = deviceNode.SerialNumber,
                        Family = deviceNode.Family,
                        Model = deviceNode.Model,
                        Hostname = deviceNode.Hostname,
                        Location = deviceNode.Location,
                        SnmpReadCommunity = deviceNode.SnmpReadCommunity,
                        FirmwareVersion = deviceNode.FirmwareVersion?.ToString() ?? "",
                        ErrorsDuringReportGeneration = "",
                        Image = this.m_engineServices.LookupDeviceImage(deviceNode)
                    };
                    // Only vendor device nodes are queried later; other devices keep the values
                    // copied from the project, with no VLANs.
                    if (deviceNode is IVendorDeviceNode)
                        modelDeviceReferences.Add(device, this.m_deviceReferenceFactory.Create(deviceNode));
                    report.Body.Devices.Add(device);
                }
                // Only aggregate connections are reported, each flattened into its individual port
                // connections; other connection types are skipped.
                foreach (IPortConnection portConnection in this.m_globalState.CurrentlyOpenProject.PhysicalNetwork.Connections.OfType<IAggregatePortConnection>().SelectMany<IAggregatePortConnection, IPortConnection>((Func<IAggregatePortConnection, IEnumerable<IPortConnection>>)(pc => pc.PortConnections)))
                {
                    // The ChassisId column shows the chassis value followed by the IP address in
                    // parentheses, as "value (ip)". When the chassis ID is missing or locally
                    // assigned, the device family takes its place. A port with an empty name is
                    // shown as "Manually added".
                    report.Body.Connections.Add(new Connection()
                    {
                        Source = new EndPoint()
                        {
                            Device = new DeviceReference()
                            {
                                Hostname = portConnection.SourcePort.Device.Hostname ?? "",
                                Location = portConnection.SourcePort.Device.Location ?? "",
                                ChassisId = portConnection.SourcePort.Device.ChassisId != null && portConnection.SourcePort.Device.ChassisId.Type != LldpChassisIdType.LocallyAssigned ? (portConnection.SourcePort.Device.ChassisId?.Value + string.Format(" ({0})", portConnection.SourcePort.Device.IPAddress)) : (portConnection.SourcePort.Device.Family + string.Format(" ({0})", portConnection.SourcePort.Device.IPAddress))
                            },
                            Port = string.IsNullOrEmpty(portConnection.SourcePort.Name?.ToString()) ? "Manually added" : (portConnection.SourcePort.Name?.ToString())
                        },
                        Target = new EndPoint()
                        {
                            Device = new DeviceReference()
                            {
                                Hostname = portConnection.TargetPort.Device.Hostname ?? "",
                                Location = portConnection.TargetPort.Device.Location ?? "",
                                ChassisId = portConnection.TargetPort.Device.ChassisId != null && portConnection.TargetPort.Device.ChassisId.Type != LldpChassisIdType.LocallyAssigned ? (portConnection.TargetPort.Device.ChassisId?.Value + string.Format(" ({0})", portConnection.TargetPort.Device.IPAddress)) : (portConnection.TargetPort.Device.Family + string.Format(" ({0})", portConnection.TargetPort.Device.IPAddress))
                            },
                            Port = string.IsNullOrEmpty(portConnection.TargetPort.Name?.ToString()) ? "Manually added" : (portConnection.TargetPort.Name?.ToString())
                        }
                    });
                }
            }), false);
            callback.Invoke("Querying devices in project.");
            // One SNMP query task runs per vendor device. Its continuation turns failures into
            // text on that device, so the continuation itself completes normally and WhenAll does
            // not fault from a device error.
            Task snmpTask = Task.WhenAll(modelDeviceReferences.Select<KeyValuePair<Device, IDeviceReference>, Task>((Func<KeyValuePair<Device, IDeviceReference>, Task>)(d => Task.Factory.StartNew<SnmpConfiguration>((Func<SnmpConfiguration>)(() => this.m_interpreterService.Execute<SnmpConfiguration>(d.Value, cancellationToken, (Func<Cli.ICommand<SnmpConfiguration>>)(() => (Cli.ICommand<SnmpConfiguration>)new GetSnmpConfiguration())))
            , cancellationToken, TaskCreationOptions.LongRunning, TaskScheduler.Default).ContinueWith((Action<Task<SnmpConfiguration>>)(t =>
                        {
                            if (t.Status == TaskStatus.RanToCompletion)
                            {
                                // A successful query replaces the read community copied from the
                                // project with the one the device reports.
                                d.Key.SnmpReadCommunity = t.Result.ReadOnlyCommunity;
                                // Empty trap hosts are dropped. For example, hosts "a", none and
                                // "c" give "a, c".
                                d.Key.TrapHostAddresses = this.MakeStringList(t.Result.TrapHost1?.ToString(), t.Result.TrapHost2?.ToString(), t.Result.TrapHost3?.ToString());
                            }
                            else
                            {
                                // A cancelled query has no exception, so it leaves no error text.
                                if (t.Exception == null)
                                    return;
                                // The SNMP and VLAN continuations of one device can run at once.
                                // Locking the device keeps their appends to the error text from
                                // overwriting each other.
                                lock (d.Key)
                                {
                                    StringBuilder stringBuilder = new StringBuilder();
                                    foreach (string str in this.ExtractMessages(t.Exception))
                                    {
                                        if (stringBuilder.Length > 0)
                                            stringBuilder.Append(", ");
                                        stringBuilder.Append(str);
                                    }
                                    d.Key.ErrorsDuringReportGeneration = string.IsNullOrEmpty(d.Key.ErrorsDuringReportGeneration) ? stringBuilder.ToString() : string.Format("{0}, {1}", d.Key.ErrorsDuringReportGeneration, stringBuilder.ToString());
                                }
                            }
                        }), cancellationToken))));
            // The VLAN query runs in parallel with the SNMP query for the same device, and
            // failures are recorded the same way.
            Task vlanTask = Task.WhenAll(modelDeviceReferences.Select<KeyValuePair<Device, IDeviceReference>, Task>((Func<KeyValuePair<Device, IDeviceReference>, Task>)(d => Task.Factory.StartNew<DeviceConfiguration>((Func<DeviceConfiguration>)(() => this.m_interpreterService.Execute<DeviceConfiguration>(d.Value, cancellationToken, (Func<Cli.ICommand<DeviceConfiguration>>)(() => (Cli.ICommand<DeviceConfiguration>)new GetVlanConfigurations())))
            , cancellationToken, TaskCreationOptions.LongRunning, TaskScheduler.Default).ContinueWith((Action<Task<DeviceConfiguration>>)(t =>
                {
                    if (t.Status == TaskStatus.RanToCompletion)
                    {
                        foreach (Configuration configuration in t.Result.Configurations)
                        {
                            bool isIpAddressEnabled;
                            CidrAddress[] addresses;
                            // For a TaldeVik4XInterface, the primary address comes first, then the
                            // secondary addresses, with null entries removed. Any other interface
                            // is cast to TaldeVik5XInterface.
                            if (configuration.Interface is TaldeVik4XInterface)
                            {
                                TaldeVik4XInterface taldeVik4Xinterface = (TaldeVik4XInterface)configuration.Interface;
                                addresses = ((IEnumerable<CidrAddress>)new CidrAddress[1]
                                {
                  taldeVik4Xinterface.PrimaryAddress
                                }).Concat(taldeVik4Xinterface.SecondaryAddress).Where((Func<CidrAddress, bool>)(a => a != null)).ToArray<CidrAddress>();
                                isIpAddressEnabled = taldeVik4Xinterface.IsIpAddressEnabled;
                            }
                            else
                            {
                                TaldeVik5XInterface taldeVik5Xinterface = (TaldeVik5XInterface)configuration.Interface;
                                addresses = taldeVik5Xinterface.Addresses;
                                // A 5X interface counts as IP-enabled when it has any address,
                                // link-local addressing or DHCP.
                                isIpAddressEnabled = taldeVik5Xinterface.Addresses.Any<CidrAddress>() || taldeVik5Xinterface.IsLinkLocalAddressEnabled || taldeVik5Xinterface.IsDhcpEnabled;
                            }
                            Vlan vlan = new Vlan()
                            {
                                Vid = (int)configuration.Vid,
                                IsIpAddressEnabled = isIpAddressEnabled,
                                Addresses = addresses
                            };
                            // Only the port names are kept, then compressed into range text by
                            // FormatPorts.
                            IEnumerable<SingleTaldeVikPortName> taggedPortNames = configuration.TaggedPorts.Select<Port, SingleTaldeVikPortName>((Func<Port, SingleTaldeVikPortName>)(p => p.Name));
                            IEnumerable<SingleTaldeVikPortName> untaggedPortNames = configuration.UntaggedPorts.Select<Port, SingleTaldeVikPortName>((Func<Port, SingleTaldeVikPortName>)(p => p.Name));
                            vlan.TaggedPorts = this.FormatPorts(taggedPortNames);
                            vlan.UntaggedPorts = this.FormatPorts(untaggedPortNames);
                            d.Key.Vlans.Add(vlan);
                        }
                    }
                    else
                    {
                        if (t.Exception == null)
                            return;
                        lock (d.Key)
                        {
                            StringBuilder stringBuilder = new StringBuilder();
                            foreach (string str in this.ExtractMessages(t.Exception))
                            {
                                if (stringBuilder.Length > 0)
                                    stringBuilder.Append(", ");
                                stringBuilder.Append(str);
                            }
                            d.Key.ErrorsDuringReportGeneration = string.IsNullOrEmpty(d.Key.ErrorsDuringReportGeneration) ? stringBuilder.ToString() : string.Format("{0}, {1}", d.Key.ErrorsDuringReportGeneration, stringBuilder.ToString());
                        }
                    }
                }), cancellationToken))));
            // Waiting on both groups makes sure every continuation has written into the devices
            // before the report is wrapped.
            Task.WhenAll(new Task[] { snmpTask, vlanTask }).Wait(cancellationToken);
            return new Result(report);
        }

        /// <summary>
        /// Skips null or empty parts and joins the rest with ", ". When all three are empty, the
        /// result is an empty string.
        /// </summary>
        private string MakeStringList(string str1, string str2, string str3)
        {
            Func<string, string, string> append = (whole, chunk) => !string.IsNullOrEmpty(chunk) ? (string.IsNullOrEmpty(whole) ? chunk : string.Format("{0}, {1}", whole, chunk)) : whole;
            return append(append(append("", str1), str2), str3);
        }

        /// <summary>
        /// Joins the single names and ranges produced by OptimizePorts with ", ".
        /// </summary>
        private string FormatPorts(IEnumerable<TypedSinglePortName> portNames)
        {
            return string.Join(", ", this.OptimizePorts(portNames));
        }

        /// <summary>
        /// The TaldeVik ports are sorted by type, slot and number, then cut into runs where each
        /// port directly follows the previous one. For example, ports 1, 2, 3 and 5 of one type
        /// with no slot give a range from 1 to 3 followed by the single port 5. A duplicated number
        /// does not follow itself, so it starts a new run.
        /// </summary>
        private IEnumerable<string> OptimizePorts(IEnumerable<TypedSinglePortName> portsEnum)
        {
            TypedSinglePortName[] ports = portsEnum.ToArray<TypedSinglePortName>();
            // Only TaldeVik port names can be merged into ranges; other names are emitted first, as
            // they are, in their input order.
            IEnumerable<SingleTaldeVikPortName> optimizablePorts = ports.OfType<SingleTaldeVikPortName>();
            IEnumerable<TypedSinglePortName> nonOptimizablePorts = ports.Where<TypedSinglePortName>((Func<TypedSinglePortName, bool>)(p => !(p is SingleTaldeVikPortName)));
            foreach (TypedSinglePortName singlePortName in nonOptimizablePorts)
                yield return singlePortName.ToString();
            SingleTaldeVikPortName firstPort = null;
            SingleTaldeVikPortName prevPort = null;
            foreach (SingleTaldeVikPortName port in optimizablePorts.OrderBy<SingleTaldeVikPortName, PortType>((Func<SingleTaldeVikPortName, PortType>)(p => p.Type)).ThenBy<SingleTaldeVikPortName, uint?>((Func<SingleTaldeVikPortName, uint?>)(p => p.Slot)).ThenBy<SingleTaldeVikPortName, uint>((Func<SingleTaldeVikPortName, uint>)(p => p.Number)))
            {
                if (firstPort == null)
                {
                    firstPort = port;
                }
                else
                {
                    // A break closes the current run: one port is emitted as a single name, more
                    // than one as a range.
                    if (!this.IsSuccessivePort(prevPort, port))
                    {
                        if (firstPort == prevPort)
                            yield return firstPort.ToString();
                        else
                            yield return this.MakePortRange(firstPort, prevPort).ToString();
                        firstPort = port;
                    }
                }
                prevPort = port;
            }
            // This emits the last open run; with no TaldeVik ports nothing is emitted, which gives an
            // empty string.
            if (firstPort != null)
            {
                if (firstPort == prevPort)
                    yield return firstPort.ToString();
                else
                    yield return this.MakePortRange(firstPort, prevPort).ToString();
            }
        }

        /// <summary>
        /// The range class is chosen from the type of the first port, 5x or otherwise 4x. The slot
        /// form is used when the first port has a slot. Because runs never cross slots, both slot
        /// values are the same.
        /// </summary>
        private TaldeVikPortNameRange MakePortRange(SingleTaldeVikPortName first, SingleTaldeVikPortName last)
        {
            if (first is SingleTaldeVik5xPortName)
            {
                if (!first.Slot.HasValue)
                    return new TaldeVik50PortNameRange(first.Type, first.Number, last.Number);
                return new TaldeVik50PortNameRange(first.Type, first.Number, last.Number, first.Slot.Value, last.Slot.Value);
            }
            if (!first.Slot.HasValue)
                return new TaldeVik4xPortNameRange(first.Type, first.Number, last.Number);
            return new TaldeVik4xPortNameRange(first.Type, first.Number, last.Number, first.Slot.Value, last.Slot.Value);
        }

        /// <summary>
        /// The ports must have the same type and the same slot, where no slot on both sides also
        /// counts as the same. The next number must then be exactly one more than the previous one.
        /// The addition is unchecked, so it wraps instead of throwing.
        /// </summary>
        private bool IsSuccessivePort(SingleTaldeVikPortName prev, SingleTaldeVikPortName next)
        {
            if (prev.Type == next.Type)
            {
                uint? slot1 = prev.Slot;
                uint? slot2 = next.Slot;
                if (slot1.GetValueOrDefault() == slot2.GetValueOrDefault() & slot1.HasValue == slot2.HasValue)
                    return unchecked(prev.Number + 1u) == next.Number;
            }
            return false;
        }

        /// <summary>
        /// Recursively unwraps nested AggregateExceptions, such as the one a faulted task reports,
        /// and yields the message of each innermost exception in order.
        /// </summary>
        private IEnumerable<string> ExtractMessages(Exception exception)
        {
            if (exception is AggregateException aggregateException)
            {
                foreach (Exception innerException in aggregateException.InnerExceptions)
                {
                    foreach (string message in this.ExtractMessages(innerException))
                        yield return message;
                }
            }
            else
                yield return exception.Message;
        }
    }
}
