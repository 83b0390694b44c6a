/*
 * Converts an LLDP chassis ID into the shared LldpChassisId type from one of two sources: a
 * numeric subtype with an SNMP octet string, or a chassis ID TLV already decoded by PacketDotNet.
 * Each known subtype maps to the matching LldpChassisId factory, and textual forms are read as
 * ASCII. Any other subtype falls back to Reserved with the raw bytes.
 */
using System.Linq;
using System.Text;
using PacketDecoder = PacketDotNet.Lldp;
using SnmpSharpNet;
using DorroZa.Common;

namespace DorroZa.Services {
    public static class LldpChassisIdUtils {
        /// <summary>
        /// Subtypes 1 to 7 follow the LLDP chassis ID numbering, from chassis component through
        /// locally assigned, and value holds the raw ID bytes.
        /// </summary>
        public static LldpChassisId CreateLldpChassisId(int subtype, OctetString value) {
            switch (subtype) {
                case 1:
                    return LldpChassisId.ChassisComponent(Encoding.ASCII.GetString(value.ToArray()));

                case 2:
                    return LldpChassisId.InterfaceAlias(Encoding.ASCII.GetString(value.ToArray()));

                case 3:
                    return LldpChassisId.PortComponent(Encoding.ASCII.GetString(value.ToArray()));

                case 4:
                    // A 6-byte value is taken as binary MAC bytes, and any other length is read as
                    // text with dashes turned into colons, so "00-11-22-33-44-55" becomes
                    // "00:11:22:33:44:55".
                    if (value.Length == 6) {
                        return LldpChassisId.MacAddress(new MacAddress((byte[]) value));
                    } else {
                        return LldpChassisId.MacAddress(Encoding.ASCII.GetString(value.ToArray()).Replace('-', ':'));
                    }

                case 5:
                    // The first byte is the IANA address family, where 1 is IPv4 and 2 is IPv6,
                    // and the bytes after it are the address itself.
                    var firstByte = value[0];
                    if (firstByte == 1 || firstByte == 2) {
                        // IPv4 or IPv6 address
                        return LldpChassisId.NetworkAddress(
                            new System.Net.IPAddress(value.ToArray().Skip(1).ToArray()));
                    } else {
                        // Other families are kept as text made of the family number and the
                        // address bytes in hex, so family 6 with bytes 0A 0B gives "IANA Address
                        // 6: 0x0A0B".
                        return LldpChassisId.NetworkAddress($"IANA Address {firstByte}: 0x{string.Join("", value.ToArray().Skip(1).Select(b => b.ToString("X2")))}");
                    }

                case 6:
                    return LldpChassisId.InterfaceName(Encoding.ASCII.GetString(value.ToArray()));

                case 7:
                    return LldpChassisId.LocallyAssigned(Encoding.ASCII.GetString(value.ToArray()));

                // Any subtype outside 1 to 7 keeps its bytes unchanged.
                default:
                    return LldpChassisId.Reserved((byte[]) value);
            }
        }

        /// <summary>
        /// Does the same mapping for a parsed TLV, where the runtime type of SubTypeValue depends
        /// on the subtype: bytes for the text forms, PhysicalAddress for MAC, NetworkAddress for
        /// network address and string for interface name.
        /// </summary>
        public static LldpChassisId CreateLldpChassisId(PacketDecoder.ChassisIdTlv chassisId) {
            switch (chassisId.SubType) {
                case PacketDecoder.ChassisSubType.InterfaceAlias:
                    return LldpChassisId.InterfaceAlias(Encoding.ASCII.GetString((byte[]) chassisId.SubTypeValue));

                case PacketDecoder.ChassisSubType.PortComponent:
                    return LldpChassisId.PortComponent(Encoding.ASCII.GetString((byte[]) chassisId.SubTypeValue));

                case PacketDecoder.ChassisSubType.MacAddress:
                    return LldpChassisId.MacAddress(new MacAddress(((System.Net.NetworkInformation.PhysicalAddress) chassisId.SubTypeValue).GetAddressBytes()));

                case PacketDecoder.ChassisSubType.NetworkAddress:
                    // Only the parsed Address is passed on, not the address family.
                    var networkAddress = (PacketDecoder.NetworkAddress) chassisId.SubTypeValue;
                    return LldpChassisId.NetworkAddress(networkAddress.Address);

                case PacketDecoder.ChassisSubType.InterfaceName:
                    return LldpChassisId.InterfaceName((string) chassisId.SubTypeValue);

                case PacketDecoder.ChassisSubType.ChassisComponent:
                    return LldpChassisId.ChassisComponent(Encoding.ASCII.GetString((byte[]) chassisId.SubTypeValue));

                case PacketDecoder.ChassisSubType.LocallyAssigned:
                    return LldpChassisId.LocallyAssigned(Encoding.ASCII.GetString((byte[]) chassisId.SubTypeValue));

                default:
                    return LldpChassisId.Reserved((byte[]) chassisId.SubTypeValue);
            }
        }
    }
}
