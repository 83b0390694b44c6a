/*
 * Converts model ports into the service layer's port type. It copies the chassis id from the
 * port's device, and the port's own type, name, number, interface index and id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services;

namespace DorroZa.Commands
{
    public static class ConnectionUtils
    {
        public static IList<Services.Port> ListLocalPorts(IDeviceNode node, bool includeManuallyAddedPorts = false)
        {
            // By default ports marked as manually added are left out; passing true keeps every
            // port of the node.
            return node.Ports
                       .Where(p => includeManuallyAddedPorts || !p.IsManuallyAdded)
                       .Select(FromModelToServiceDto)
                       .ToList();
        }

        public static Services.Port FromModelToServiceDto(IPort model)
        {
            return new Services.Port
            {
                ChassisId = model.Device.ChassisId,
                PortType = model.Type,
                PortName = model.Name,
                PortNumber = model.PortNumber,
                InterfaceIndex = model.InterfaceIndex,
                PortId = model.PortId
            };
        }
    }
}
