/*
 * Scans a device node for its ports and merges the result into the node's port list. The work is
 * split into three steps that share state through fields. DoPrepare clears earlier results and
 * builds the device reference, DoExecute runs the scan and records whether the device answered,
 * and DoApply writes reachability and ports back to the node. DoExecute therefore relies on
 * DoPrepare having set m_deviceReference first. The merge only adds missing ports and fills in
 * unknown physical layers; ports absent from the scan stay on the node.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorroZa.Common;
using DorroZa.Models.Extensions;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services;
using Port = DorroZa.Services.Port;

namespace DorroZa.Commands
{
    public class GetPortsCommand : CancellableCommand
    {
        private readonly IDeviceScanner m_deviceScanner;
        private readonly IVendorPortFactory m_vendorPortFactory;
        private readonly IDeviceNode m_networkNode;
        /// <summary>
        /// Set only in DoExecute. If the scan throws anything other than a timeout, this keeps
        /// whatever value it held before.
        /// </summary>
        private AccessibilityState m_accessibilityState;
        private IList<Port> m_foundPorts;
        private IDeviceReference m_deviceReference;
        private readonly IOemPortFactory m_oemPortFactory;
        private readonly IUnknownPortFactory m_unknownPortFactory;
        private readonly IDeviceReferenceFactory m_deviceReferenceFactory;

        public GetPortsCommand(IDeviceNode node, IDeviceScanner deviceScanner,
            System.Threading.CancellationToken cancellationToken, IVendorPortFactory vendorPortFactory,
            IOemPortFactory oemPortFactory, IUnknownPortFactory unknownPortFactory,
            IDeviceReferenceFactory deviceReferenceFactory
        ) : base(cancellationToken)
        {
            if (node == null)
            {
                throw new ArgumentNullException("node");
            }

            if (deviceScanner == null)
            {
                throw new ArgumentNullException("deviceScanner");
            }

            if (vendorPortFactory == null)
            {
                throw new ArgumentNullException("vendorPortFactory");
            }

            if (oemPortFactory == null)
            {
                throw new ArgumentNullException("oemPortFactory");
            }

            if (unknownPortFactory == null)
            {
                throw new ArgumentNullException("unknownPortFactory");
            }

            if (deviceReferenceFactory == null)
            {
                throw new ArgumentNullException("deviceReferenceFactory");
            }

            m_networkNode = node;
            m_deviceScanner = deviceScanner;
            m_vendorPortFactory = vendorPortFactory;
            m_oemPortFactory = oemPortFactory;
            m_unknownPortFactory = unknownPortFactory;
            m_deviceReferenceFactory = deviceReferenceFactory;
        }

        protected override void DoPrepare()
        {
            // Clearing the previous results means a timed-out run cannot merge ports left over
            // from an earlier run of the same command instance.
            m_foundPorts = null;
            m_deviceReference = m_deviceReferenceFactory.Create(m_networkNode);
        }

        protected override void DoExecute(ICommandStatusReporter commandStatusReporter)
        {
            try
            {
                commandStatusReporter.ReportProgress(-1, "Getting port information");
                // ToList forces the scan's enumeration here, inside the try, so a timeout raised
                // while enumerating is caught as well.
                m_foundPorts = m_deviceScanner.GetPorts(m_deviceReference, CancellationToken).ToList();
                m_accessibilityState = AccessibilityState.Accessible;
            }
            catch(TimeoutException)
            {
                // A timeout is not rethrown. m_foundPorts stays null, so DoApply marks the node
                // Inaccessible and adds no ports. Other exceptions propagate out of DoExecute.
                m_accessibilityState = AccessibilityState.Inaccessible;
            }            
        }

        protected override void DoApply()
        {
            m_networkNode.SNMPReachable = m_accessibilityState; 

            if (m_foundPorts == null)

            {
                return;
            }

            foreach (var port in m_foundPorts)
                {
                    // Ports are matched by PortId only. The name, type and number of an existing
                    // port are never overwritten.
                    var matchedPort = m_networkNode.Ports.FirstOrDefault(p => p.PortId == port.PortId);
                    if (matchedPort == null)
                    {
                        // The factory is chosen by the node's runtime type, checked in this order:
                        // vendor, then OEM, then anything else. The vendor factory takes the false
                        // flag before PortNumber while the other two take it after, so keep each
                        // call matched to its own factory's parameter order.
                        if (m_networkNode is IVendorDeviceNode)
                        {
                            m_networkNode.Ports.Add(m_vendorPortFactory.Create(port.PortName, port.PortType, port.PortId,
                                false, port.PortNumber, port.PhysicalLayer, port.InterfaceIndex));
                        }
                        else if (m_networkNode is IOemDeviceNode)
                        {
                            m_networkNode.Ports.Add(m_oemPortFactory.Create(port.PortName, port.PortType, port.PortId, port.PortNumber,
                                false, port.PhysicalLayer, port.InterfaceIndex));
                        }
                        else
                        {
                            m_networkNode.Ports.Add(m_unknownPortFactory.Create(port.PortName, port.PortType, port.PortId,
                                port.PortNumber,
                                false, port.PhysicalLayer, port.InterfaceIndex));
                        }
                    }
                    else
                    {
                        // An existing port's physical layer is replaced only while it is still
                        // Unknown. For example, a stored Unknown port scanned with a known layer
                        // takes that layer, but a port that already has a known layer keeps it
                        // even if the scan reports another.
                        if (matchedPort.PhysicalLayer == PhysicalLayer.Unknown &&
                            matchedPort.PhysicalLayer != port.PhysicalLayer)
                        {
                            matchedPort.PhysicalLayer = port.PhysicalLayer;
                        }
                    }
                }            
        }
    }
}
