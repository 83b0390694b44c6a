/*
 * Builds the measurement descriptor tree for one device. Create yields an SNR group over the
 * Ethernet ports, a power entry when PoE and a FRNT mode are both present, an SFP group when the
 * model supports SFPs, and a WLAN group. The SFP and WLAN children are not built in Create. They
 * are closures that call the private SNMP helpers when a lazy group is expanded, so they reach
 * back into this instance's read-only fields after Create has returned. Capability checks pair the
 * vendor's capability table with a device description built from the node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DorroZa.Common;
using DorroZa.Common.Snmp;
using DorroZa.Diagnostics.Probes.Snmp;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services;
using VendorBranding;

namespace DorroZa.Diagnostics.Descriptors
{
    /// <summary>
    /// Builds the device-specific tree of measurement groups, depending on the model's
    /// capabilities.
    /// </summary>
    public class MeasurementDescriptorFactory : IMeasurementDescriptorFactory
    {
        /// <summary>
        /// Passed to every probe this factory builds, including the probes built later inside the
        /// lazy closures.
        /// </summary>
        private readonly IMeasurementFactory m_measurementFactory;
        /// <summary>
        /// Used only by the two table queries, which run when a lazy group fetches children rather
        /// than when Create is enumerated.
        /// </summary>
        private readonly IHighLevelSnmpClient m_highLevelSnmpClient;
        /// <summary>
        /// Supplies the capability table that ModelHasPoe and ModelSupportsSfps query.
        /// </summary>
        private readonly IVendor m_vendor;
        /// <summary>
        /// Turns a vendor node into the description the capability checks take.
        /// </summary>
        private readonly IDeviceDescriptionFactory m_deviceDescriptionFactory;

        public MeasurementDescriptorFactory(
            IMeasurementFactory measurementFactory, IHighLevelSnmpClient highLevelSnmpClient, IVendor vendor,
            IDeviceDescriptionFactory deviceDescriptionFactory)
        {
            // Each dependency is checked in turn, and the first null one throws
            // ArgumentNullException with its parameter name. Every private helper can therefore
            // dereference the fields without checking them.
            if (measurementFactory == null)
            {
                throw new ArgumentNullException("measurementFactory");
            }

            if (highLevelSnmpClient == null)
            {
                throw new ArgumentNullException("highLevelSnmpClient");
            }

            if (vendor == null)
            {
                throw new ArgumentNullException("vendor");
            }

            if (deviceDescriptionFactory == null)
            {
                throw new ArgumentNullException("deviceDescriptionFactory");
            }

            // Assigned only after all four checks pass, so a constructed factory has no unset
            // dependency.
            m_measurementFactory = measurementFactory;
            m_highLevelSnmpClient = highLevelSnmpClient;
            m_vendor = vendor;
            m_deviceDescriptionFactory = deviceDescriptionFactory;
        }

        /// <summary>
        /// An iterator, so nothing runs, including the cast below, until the result is enumerated.
        /// Each enumeration builds new probes, including new stateful SNR probes.
        /// </summary>
        public IEnumerable<IAbstractMeasurementDescriptor> Create(IKnownDeviceNode knownDeviceNode, bool enableExperimentalFeatures)
        {
            // The cast throws InvalidCastException if the node is not an IVendorDeviceNode.
            var vendorDeviceNode = (IVendorDeviceNode)knownDeviceNode;

            // The SNR group is always emitted, with one entry per Ethernet port.
            yield return new MeasurementDescriptorGroup(
                "SNR Margin",
                knownDeviceNode.Ports.Where(p => p.Type == PortType.Ethernet).Select(
                    p => new ConcreteMeasurementDescriptor(
                        p.Name.ToString(), Unit.SnrMargin, new ShdslSnrProbe(p, m_measurementFactory))
                    { Keys = new[] { (p.Name as SingleTaldeVikPortName)?.QualifiedName ?? p.Name.ToString() } }));

            // Power supplied is shown only when the model has PoE and a FRNT mode is enabled.
            if (ModelHasPoe(vendorDeviceNode) && HasFrntEnabled(vendorDeviceNode))
            {
                // The probe receives no port, unlike the SNR and SFP probes. A new instance is
                // created on every enumeration of Create.
                yield return new ConcreteMeasurementDescriptor("Power supplied", Unit.Watt, new PoePowerUsageProbe(m_measurementFactory));
            }

            // ModelHasPoe is always evaluated above, since it is the left operand of the &&, and
            // this check always runs. Reaching this point has therefore called the description
            // factory twice.
            if (ModelSupportsSfps(vendorDeviceNode))
            {
                // The SFP port list is queried separately by each of the three lazy groups
                // whenever they are expanded.
                yield return new MeasurementDescriptorGroup(
                    "SFP information",
                    new List<IAbstractMeasurementDescriptor>
                    {
                        new LazyMeasurementDescriptorGroup(
                            "Temperature",
                            (device, cancellationToken) => GetSfpPorts(device, cancellationToken).Select(
                                port => new ConcreteMeasurementDescriptor(
                                    port.Name.ToString(), Unit.Temperature,
                                    new SfpPortTemperatureProbe((uint)port.InterfaceIndex, m_measurementFactory)))),
                        new LazyMeasurementDescriptorGroup(
                            "TX power",
                            (device, cancellationToken) => GetSfpPorts(device, cancellationToken).Select(
                                port => new ConcreteMeasurementDescriptor(
                                    port.Name.ToString(), Unit.Dbm,
                                    new SfpPortTxPowerProbe((uint)port.InterfaceIndex, m_measurementFactory)))),
                        new LazyMeasurementDescriptorGroup(
                            "RX power",
                            (device, cancellationToken) => GetSfpPorts(device, cancellationToken).Select(
                                port => new ConcreteMeasurementDescriptor(
                                    port.Name.ToString(), Unit.Dbm,
                                    new SfpPortRxPowerProbe((uint)port.InterfaceIndex, m_measurementFactory))))
                    });
            }

            // WLAN interfaces are always offered and resolved lazily from an SNMP table. Rows with
            // an all-zero MAC are skipped.
            yield return new LazyMeasurementDescriptorGroup(
                "WLAN",
                (device, cancellationToken) => GetWlanInterfaces(device, cancellationToken).Where(
                    @interface => @interface.MacName.ToString() != "00:00:00:00:00:00")
                    .GroupBy(@interface => @interface.WlanName.ToString())
                    .Select(
                        ifGroup => new MeasurementDescriptorGroup(
                            ifGroup.Key.ToString(),
                            ifGroup.GroupBy(@interface2 => @interface2.MacName.ToString())
                                .Select(
                                    macGroup => new MeasurementDescriptorGroup(
                                        macGroup.Key.ToString(),
                                        new List<IAbstractMeasurementDescriptor>
                                        {
                                            new ConcreteMeasurementDescriptor(
                                                "Chain 0", Unit.Dbm,
                                                new RssiProbe(macGroup.Single().Index, 0, m_measurementFactory)),
                                            new ConcreteMeasurementDescriptor(
                                                "Chain 1", Unit.Dbm,
                                                new RssiProbe(macGroup.Single().Index, 1, m_measurementFactory)),
                                            new ConcreteMeasurementDescriptor(
                                                "Chain 2", Unit.Dbm,
                                                new RssiProbe(macGroup.Single().Index, 2, m_measurementFactory))
                                        })))));
        }

        /// <summary>
        /// Supplies the rows that the WLAN group groups by WLAN name and then by MAC. The closure
        /// calls Single on each MAC group, which requires exactly one row per WLAN name and MAC
        /// pair. For example, two rows with the same WLAN name and MAC make Single throw when that
        /// group is evaluated.
        /// </summary>
        private IEnumerable<SwDrvConStatTableRow> GetWlanInterfaces(
            IKnownDeviceNode device, CancellationToken cancellationToken)
        {
            // The cancellation token from the lazy group's GetChildren is passed through, together
            // with the node's effective read community and IP address.
            return m_highLevelSnmpClient.QueryTable<SwDrvConStatTableRow>(
                    device.EffectiveSnmpReadCommunity, device.IPAddress, cancellationToken);
        }

        /// <summary>
        /// Builds a new description from the node on each call and asks the vendor's capability
        /// table whether that model has PoE.
        /// </summary>
        private bool ModelHasPoe(IVendorDeviceNode device)
        {
            return m_vendor.Devices.Capabilities.HasPoE(m_deviceDescriptionFactory.Create(device));
        }

        /// <summary>
        /// Works like ModelHasPoe but asks about SFP support. Its result decides whether the whole
        /// SFP group is emitted.
        /// </summary>
        private bool ModelSupportsSfps(IVendorDeviceNode device)
        {
            return m_vendor.Devices.Capabilities.SupportsSfps(m_deviceDescriptionFactory.Create(device));
        }

        /// <summary>
        /// FRNTMode can be null, and a null mode counts as not enabled.
        /// </summary>
        private bool HasFrntEnabled(IVendorDeviceNode device)
        {
            // A mode of FocalPoint or Member gives true. Any other enum value gives false, as does
            // no value.
            return device.FRNTMode.HasValue
                && (device.FRNTMode.Value == FrntMode.FocalPoint || device.FRNTMode.Value == FrntMode.Member);
        }

        /// <summary>
        /// Differs from GetWlanInterfaces only in its row type, which selects the table being
        /// queried.
        /// </summary>
        private IEnumerable<SfpDdmPortTableRow> QuerySfpDdmPorts(IKnownDeviceNode device, CancellationToken cancellationToken)
        {
            return m_highLevelSnmpClient.QueryTable<SfpDdmPortTableRow>(
                    device.EffectiveSnmpReadCommunity, device.IPAddress, cancellationToken);
        }

        /// <summary>
        /// Only table rows whose index matches a known port are kept, so SFP rows for unknown
        /// interfaces are dropped. The query is lazy and runs during enumeration.
        /// </summary>
        private IEnumerable<IPort> GetSfpPorts(IKnownDeviceNode device, CancellationToken cancellationToken)
        {
            // Each row is matched to the first port with the same interface index. For example,
            // rows with indexes 5 and 9 against ports with indexes 5 and 7 yield only the port for
            // 5. If two ports share an index, the first one wins. Row order is kept, and two rows
            // with the same index give the same port twice. The SFP closures in Create cast the
            // matched port's index to uint.
            return QuerySfpDdmPorts(device, cancellationToken)
                .Select(row => new
                {
                    row,
                    port = device.Ports.FirstOrDefault(p => p.InterfaceIndex == row.Index)
                })
                .Where(m => m.port != null)
                .Select(m => m.port);
        }
    }
}
