/*
 * Base for VLAN edit commands that maps a port's type to its CLI keyword: Dsl gives 'dsl',
 * Ethernet gives 'eth', and any other type throws ArgumentException.
 */
using System;
using DorroZa.Common;

namespace DorroZa.Cli.TaldeVik.Commands.Internal.Vlan
{
    public abstract class VlanEditCommandBase : Command
    {
        protected string GetPortTypeString(TypedSinglePortName portName)
        {
            switch (portName.Type)
            {
                case PortType.Dsl:
                    return "dsl";
                case PortType.Ethernet:
                    return "eth";
                default:
                    throw new ArgumentException("Unknown port type", nameof(portName));
            }
        }
    }
}
