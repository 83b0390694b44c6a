using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DorroZa.Cli;
using DorroZa.Cli.TaldeVik.Commands;
using DorroZa.Common;
using DorroZa.Common.Snmp;
using DorroZa.Services.Cli;
using DorroZa.Services.TaldeVik;
using VendorBranding;

namespace DorroZa.Services.TaldeVik.Fdb;

/// <summary>
/// Service for scanning the forwarding database (FDB) of TaldeVik devices.
/// </summary>
public class ScanningService : IScanningService
{
    private readonly IHighLevelSnmpClient m_highLevelSnmpClient;
    private readonly IVendor m_vendor;
    private readonly IInterpreterService m_interpreterService;

    /// <summary>
    /// Initializes a new instance of the <see cref="ScanningService"/> class.
    /// </summary>
    /// <param name="highLevelSnmpClient">The high-level SNMP client.</param>
    /// <param name="vendor">The vendor information.</param>
    /// <param name="interpreterService">The interpreter service.</param>
    /// <exception cref="ArgumentNullException">
    /// Thrown when <paramref name="highLevelSnmpClient"/>, <paramref name="vendor"/>, or <paramref name="interpreterService"/> is <see langword="null"/>.
    /// </exception>
    public ScanningService(IHighLevelSnmpClient highLevelSnmpClient, IVendor vendor, IInterpreterService interpreterService)
    {
        if (highLevelSnmpClient == null)
        {
            throw new ArgumentNullException("highLevelSnmpClient");
        }

        if (vendor == null)
        {
            throw new ArgumentNullException("vendor");
        }

        if (interpreterService == null)
        {
            throw new ArgumentNullException("interpreterService");
        }

        this.m_highLevelSnmpClient = highLevelSnmpClient;
        this.m_vendor = vendor;
        this.m_interpreterService = interpreterService;
    }

    /// <summary>
    /// Scans the forwarding database of a TaldeVik device.
    /// </summary>
    /// <param name="deviceReference">The device reference.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>The forwarding database device information.</returns>
    public ForwardingDatabaseDeviceInfo Scan(IDeviceReference deviceReference, CancellationToken cancellationToken)
    {
        // The LLDP neighbour table is read first so that trunk ports are known before any
        // forwarding entries are placed.
        IEnumerable<LldpRemTableRow> lldpRemTable =
            m_highLevelSnmpClient.QueryTable<LldpRemTableRow>(deviceReference.SnmpReadCommunity, deviceReference.IpAddress, cancellationToken);

        List<Dot1DBasePortTableRow> dot1DBasePortTable =
            m_highLevelSnmpClient.QueryTable<Dot1DBasePortTableRow>(deviceReference.SnmpReadCommunity, deviceReference.IpAddress, cancellationToken).ToList();

        var result = new Dictionary<int, PortInfo>();

        // A neighbour counts as a known device only when its chassis ID is a MAC whose text starts
        // with one of the vendor's native prefixes; other neighbours leave the port to be treated
        // as access.
        foreach (LldpRemTableRow row in lldpRemTable.Where(row => row.ChassisIdSubtype == (int)LldpChassisIdType.MacAddress && IsVendorAddress(row.ChassisId.ToArray())))
        {
            // Single throws if the bridge port table has no row, or more than one row, for the
            // LLDP local port number.
            Dot1DBasePortTableRow station = dot1DBasePortTable.Single(bp => bp.Port == row.LocalPortNum);

            // Two known neighbours on the same interface index mark it as trunk only once.
            result[station.IfIndex.Value] = PortInfo.Trunk();
        }

        IEnumerable<Dot1dTpFdbTableRow> dot1dTpFdbTable =
            m_highLevelSnmpClient.QueryTable<Dot1dTpFdbTableRow>(deviceReference.SnmpReadCommunity, deviceReference.IpAddress, cancellationToken)
                .Where(fdb => (int)fdb.FdbPort != 0)
                .ToList();

        foreach (Dot1dTpFdbTableRow row in dot1dTpFdbTable)
        {
            Dot1DBasePortTableRow station = dot1DBasePortTable.Single(bp => bp.Port == row.FdbPort.Value);

            // Trunk ports record no addresses; MACs seen behind a known device are not access
            // hosts.
            if (result.TryGetValue(station.IfIndex.Value, out PortInfo knownEntry) && knownEntry.ConnectionMode == ConnectionMode.Trunk)
            {
                continue;
            }

            if (!result.TryGetValue(station.IfIndex.Value, out PortInfo existingEntry))
            {
                // The first learned address on a port marks it as access; ports never seen in
                // either table get no entry at all, so Unused is never set here.
                result.Add(station.IfIndex.Value, existingEntry = PortInfo.Access());
            }

            existingEntry.Addresses.Add(new MacAddressWildcard(new MacAddress(row.FdbAddress.ToArray())));
        }

        var portInfo = new ForwardingDatabaseDeviceInfo();

        foreach (KeyValuePair<int, PortInfo> kvp in result)
        {
            portInfo.Entries.Add(new ForwardingDatabaseDeviceInfo.FdbPortDetail
            {
                IfIndex = (uint)kvp.Key,
                FdbAddresses = kvp.Value.Addresses.ToList(),
                ConnectionMode = kvp.Value.ConnectionMode
            });
        }

        return portInfo;
    }

    /// <summary>
    /// Checks if LLDP is enabled on a TaldeVik device.
    /// </summary>
    /// <param name="deviceReference">The device reference.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns><see langword="true"/> if LLDP is enabled, <see langword="false"/> otherwise.</returns>
    public bool IsLldpEnabled(IDeviceReference deviceReference, CancellationToken cancellationToken)
    {
        return m_interpreterService.Execute(deviceReference, cancellationToken, () => new GetLldpStatus());
    }

    private bool IsVendorAddress(byte[] macBytes)
    {
        var mac = new MacAddress(macBytes);

        // The match is on text, so each prefix must be in the same format MacAddress.ToString
        // gives; letter case is ignored.
        return m_vendor.Devices.NativeMacPrefixes.Any(mp => mac.ToString().StartsWith(mp, StringComparison.OrdinalIgnoreCase));
    }
}
