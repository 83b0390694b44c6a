using System.Collections.Generic;

namespace DorroZa.Services.TaldeVik.Security.PortAccess8021x;

/// <summary>
/// Represents a RADIUS server.
/// </summary>
public class RadiusServer : RadiusSettingsEntry
{
    /// <summary>
    /// Gets or sets the address of the RADIUS server.
    /// </summary>
    public string Address { get; set; } = default!;

    /// <summary>
    /// Gets or sets the port number of the RADIUS server.
    /// </summary>
    public int Port { get; set; } = default!;

    /// <summary>
    /// Gets or sets the password for accessing the RADIUS server.
    /// </summary>
    public string Password { get; set; } = default!;
}

/// <summary>
/// Represents a group of RADIUS servers.
/// </summary>
public class RadiusServerGroup : RadiusSettingsEntry
{
    /// <summary>
    /// Gets or sets the list of RADIUS servers in the group.
    /// </summary>
    public IList<RadiusServer> Servers { get; set;} = default!;
}

/// <summary>
/// Represents the settings for RADIUS authentication.
/// </summary>
public class RadiusSettings
{
    /// <summary>
    /// Gets or sets the list of RADIUS servers.
    /// </summary>
    public IList<RadiusServer> RadiusServers { get; set; } = default!;

    /// <summary>
    /// Gets or sets the list of RADIUS server groups.
    /// </summary>
    public IList<RadiusServerGroup> RadiusServerGroups { get; set; } = default!;
}

/// <summary>
/// Base class for RADIUS settings entries.
/// </summary>
public class RadiusSettingsEntry
{
    /// <summary>
    /// Gets or sets the ID of the RADIUS settings entry.
    /// </summary>
    public uint Id { get; set; } = default!;

    /// <summary>
    /// Gets or sets a value indicating whether this entry is used for authentication.
    /// </summary>
    public bool UseForAuthentication { get; set; } = default!;

    /// <summary>
    /// Gets or sets the description of the RADIUS settings entry.
    /// </summary>
    public string Description { get; set; } = default!;
}
