/*
 * Turns an LLDP port ID into the common LldpPortId type, whether it arrives as a subtype number
 * plus raw octets read over SNMP or as a PortIdTlv from a captured frame. Both overloads send each
 * of the seven defined subtypes to the matching LldpPortId factory method and anything else to
 * Reserved with the raw bytes, so callers get the same kinds from either source. The text subtypes
 * are decoded as ASCII.
 */
using System.Linq;
using System.Net.NetworkInformation;
using System.Text;
using SnmpSharpNet;
using DorroZa.Common;

namespace DorroZa.Services
{
    public static class LldpPortIdUtils
    {
        public static LldpPortId CreateLldpPortId(int subtype, OctetString value)
        {
            // The numbers follow the IEEE 802.1AB port ID subtypes, from 1 for interface alias to
            // 7 for locally assigned; 0 and values above 7 fall to the default case.
            switch (subtype)
            {
                case 1:
                    return LldpPortId.InterfaceAlias(Encoding.ASCII.GetString(value.ToArray()));

                case 2:
                    return LldpPortId.PortComponent(Encoding.ASCII.GetString(value.ToArray()));

                case 3:
                    return LldpPortId.MacAddress(new MacAddress((byte[])value));

                case 4:
                    var addressFamily = value[0];
                    if (addressFamily == 1 || addressFamily == 2)
                    {
                        return LldpPortId.NetworkAddress(new System.Net.IPAddress(value.ToArray().Skip(1).ToArray()));
                    }
                    else
                    {
                        return LldpPortId.NetworkAddress($"IANA Address {addressFamily}: 0x{string.Join("", value.ToArray().Skip(1).Select(b => b.ToString("X2")))}");
                    }

                case 5:
                    return LldpPortId.InterfaceName(Encoding.ASCII.GetString(value.ToArray()));

                case 6:
                    return LldpPortId.AgentCircuitId(Encoding.ASCII.GetString(value.ToArray()));

                case 7:
                    return LldpPortId.LocallyAssigned(Encoding.ASCII.GetString(value.ToArray()));

                default:
                    return LldpPortId.Reserved((byte[])value);
            }
        }

        public static LldpPortId CreateLldpPortId(PacketDotNet.Lldp.PortIdTlv portId)
        {
            // PacketDotNet has already parsed the value, so its runtime type depends on the
            // subtype: a byte array for the text and reserved kinds, a PhysicalAddress for MAC and
            // a NetworkAddress for network addresses. Each cast relies on that pairing.
            switch (portId.SubType)
            {
                case PacketDotNet.Lldp.PortSubType.InterfaceAlias:
                    return LldpPortId.InterfaceAlias(Encoding.ASCII.GetString((byte[])portId.SubTypeValue));

                case PacketDotNet.Lldp.PortSubType.PortComponent:
                    return LldpPortId.PortComponent(Encoding.ASCII.GetString((byte[])portId.SubTypeValue));

                case PacketDotNet.Lldp.PortSubType.MacAddress:
                    return LldpPortId.MacAddress(new MacAddress(((PhysicalAddress)portId.SubTypeValue).GetAddressBytes()));

                case PacketDotNet.Lldp.PortSubType.NetworkAddress:
                    return LldpPortId.NetworkAddress(((PacketDotNet.Lldp.NetworkAddress)portId.SubTypeValue).Address);

                case PacketDotNet.Lldp.PortSubType.InterfaceName:
                    return LldpPortId.InterfaceName(Encoding.ASCII.GetString((byte[])portId.SubTypeValue));

                case PacketDotNet.Lldp.PortSubType.AgentCircuitId:
                    return LldpPortId.AgentCircuitId(Encoding.ASCII.GetString((byte[])portId.SubTypeValue));

                case PacketDotNet.Lldp.PortSubType.LocallyAssigned:
                    return LldpPortId.LocallyAssigned(Encoding.ASCII.GetString((byte[])portId.SubTypeValue));

                default:
                    return LldpPortId.Reserved((byte[])portId.SubTypeValue);
            }
        }
    }
}
