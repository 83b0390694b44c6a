using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using DorroZa.Cli;
using DorroZa.Cli.TaldeVik.Commands;
using DorroZa.Cli.TaldeVik.Commands.Dto.MacAuth;
using DorroZa.Common;
using DorroZa.Services.Cli;

namespace DorroZa.Services.TaldeVik.Security.MacFilter;

/// <summary>
/// Service for managing MAC filters on TaldeVik devices.
/// </summary>
public class Service : IService
{
    private readonly IInterpreterService m_interpreterService;

    /// <summary>
    /// Initializes a new instance of the <see cref="Service"/> class.
    /// </summary>
    /// <param name="interpreterService">The interpreter service.</param>
    /// <exception cref="ArgumentNullException"><paramref name="interpreterService"/> is <see langword="null"/>.</exception>
    public Service(IInterpreterService interpreterService)
    {
        if (interpreterService == null)
        {
            throw new ArgumentNullException("interpreterService");
        }

        m_interpreterService = interpreterService;
    }

    /// <summary>
    /// Applies MAC filters on the specified ports of a TaldeVik device.
    /// </summary>
    /// <param name="deviceReference">The device reference.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <param name="ports">The ports to apply the MAC filters on.</param>
    public void ApplyMacFilter(IDeviceReference deviceReference, CancellationToken cancellationToken, IEnumerable<Port> ports)
    {
        m_interpreterService.Execute(deviceReference, cancellationToken, () => new SetMacAuthSettings(Convert(ports)));
    }

    /// <summary>
    /// The address list is handed over by reference, not copied, so changing it before the command
    /// runs also changes what is sent.
    /// </summary>
    private Settings Convert(IEnumerable<Port> ports)
    {
        List<PortMacAuthInfo> macAuth = ports.Select(port => new PortMacAuthInfo
        {
            IsTrunk = port.IsTrunk,
            IsEnabled = port.IsEnabled,
            PortName = port.PortName,
            Addresses = port.Addresses,
        })
                .ToList();

        return new Settings
        {
            Ports = macAuth
        };
    }

    /// <summary>
    /// Gets the MAC filter settings from the specified TaldeVik device.
    /// </summary>
    /// <param name="deviceReference">The device reference.</param>
    /// <param name="cancellationToken">The cancellation token.</param>
    /// <returns>The MAC filter settings.</returns>
    public MacFilter GetMacFilterSettings(IDeviceReference deviceReference, CancellationToken cancellationToken)
    {
        return Convert(m_interpreterService.Execute(deviceReference, cancellationToken, () => new GetMacFilterSettings()));
    }

    /// <summary>
    /// Only lists that are enabled and active on at least one VLAN count; addresses of the others
    /// are dropped, so the result can be empty even when lists exist.
    /// </summary>
    private MacFilter Convert(MacAuthenticationSettings macFilterSettings)
    {
        var filter = new MacFilter();

        foreach (MacAuthList entry in macFilterSettings.MacAuthList)
        {
            // Both flags must be true; an enabled list that is active on no VLAN is left out.
            if (entry.IsMacAuthListEnabled && entry.IsMacAuthEnabledOnAnyVlan)
            {
                foreach (var addresses in entry.AddressesPerPort)
                {
                    AddPortAndMacAddress(filter, addresses.Key, addresses.Value);
                }
            }
        }

        return filter;
    }

    /// <summary>
    /// The same port can show up in several lists, so its addresses are merged into one list
    /// instead of adding the key twice, which would throw.
    /// </summary>
    private static void AddPortAndMacAddress(MacFilter macFilter, SingleTaldeVikPortName portName, IEnumerable<MacAddressWildcard> addresses)
    {
        // SingleOrDefault scans every key with Equals rather than looking it up by hash, so the
        // match follows the port name's Equals alone; a missing port gives a null list.
        var list = macFilter.MacFiltersPerPort.SingleOrDefault(m => object.Equals(m.Key, portName)).Value;

        if (list == null)
        {
            macFilter.MacFiltersPerPort.Add(new KeyValuePair<SingleTaldeVikPortName, List<MacAddressWildcard>>(portName, new List<MacAddressWildcard>(addresses)));
        }
        else
        {
            // Duplicate addresses are kept, since a List does not drop repeats.
            list.AddRange(addresses);
        }
    }
}

/// <summary>
/// Represents a port in the MAC filter.
/// </summary>
public class Port
{
    /// <summary>
    /// Gets or sets a value indicating whether the port is a trunk.
    /// </summary>
    public bool IsTrunk { get; set; }

    /// <summary>
    /// Gets or sets a value indicating whether the port is enabled.
    /// </summary>
    public bool IsEnabled { get; set; }

    /// <summary>
    /// Gets or sets the name of the port.
    /// </summary>
    public SingleTaldeVikPortName PortName { get; set; } = default!;

    /// <summary>
    /// Gets or sets the MAC address wildcards for the port.
    /// </summary>
    public IList<MacAddressWildcard> Addresses { get; set; } = default!;
}
