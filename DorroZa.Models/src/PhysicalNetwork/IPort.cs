/*
 * A port on a device node, with an LLDP port ID, name, type, number and interface index. It has
 * one slot for a port connection and one for a DorroZa connection, plus a physical layer. Changes
 * to the device, the port connection and the physical layer raise events.
 */
using JetBrains.Annotations;
using System;
using Common = DorroZa.Common;
using PhysicalNetworkExceptions = DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Models.PhysicalNetwork
{
    public interface IPort
    {
        Common.LldpPortId PortId { get; }

        IDeviceNode Device { get; set; }

        event Action<IPort> DeviceChanged;

        Common.PortType Type { get; }

        Common.BasePortName Name { get; }

        event Action<IPort> PortConnectionChanged;

        IPortConnection PortConnection { get; set; }

        IDorroZaConnection DorroZaConnection { get; }

        bool IsManuallyAdded { get; }

        Common.PhysicalLayer PhysicalLayer { get; set; }
        event Action PhysicalLayerChanged;

        int PortNumber { get; }
        int InterfaceIndex { get; }
    }
}
