using System.Collections.Generic;

namespace DorroZa.Services.TaldeVik.Security.PortAccess8021x;

/// <summary>
/// Represents the settings for port access 802.1x.
/// </summary>
public class Settings
{
    /// <summary>
    /// Gets or sets the RADIUS settings.
    /// </summary>
    public RadiusSettings RadiusSettings { get; set; } = default!;

    /// <summary>
    /// Gets or sets the VLAN settings.
    /// </summary>
    public IDictionary<uint, VlanSettings> VlanSettings { get; set; } = default!;
}

/// <summary>
/// Represents the settings for a specific VLAN.
/// </summary>
public class VlanSettings
{
    /// <summary>
    /// Gets or sets a value indicating whether 802.1x is enabled on the VLAN.
    /// </summary>
    public bool Is8021xEnabled { get; set; } = default!;

    /// <summary>
    /// Gets or sets the list of exclusion ports for the VLAN.
    /// </summary>
    public IList<Port> ExclusionPorts { get; set; } = default!;
}
