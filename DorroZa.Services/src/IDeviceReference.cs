/*
 * Declares the identity, credentials and descriptive data held for one device. Services use it to
 * reach the device (IP, password, SNMP community) and to find its backup directory.
 */
using System;
using System.Net;
using DorroZa.Common;

namespace DorroZa.Services
{
    public interface IDeviceReference
    {
        Guid Id { get; }
        IPAddress IpAddress { get; }
        IPAddress Netmask { get; }
        LldpChassisId ChassisId { get; }
        string AdminPassword { get; }
        string SnmpReadCommunity { get; }
        DorroZa.Common.Version FirmwareVersion { get; }
        string Hostname { get; }
        string Location { get; }
        string Family { get; }
        string Model { get; }
        string BackupDirectory { get; }
        string Architecture { get; }
        string Platform { get; }
        string Product { get; }
    }
}
