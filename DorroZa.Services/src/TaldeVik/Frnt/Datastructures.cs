using System.Collections.Generic;

namespace DorroZa.Services.TaldeVik.Frnt;

using DorroZa.Common;

/// <summary>
/// Represents an Aggregate Port.
/// </summary>
public class AggregatePort : Port
{
    /// <summary>
    /// Gets or sets a value indicating whether the port is static or not.
    /// </summary>
    public bool IsStatic { get; set; }

    /// <summary>
    /// Gets or sets the list of component ports that make up this aggregate port.
    /// </summary>
    public IList<Port> ComponentPorts { get; set; } = default!;
}

/// <summary>
/// Represents a port.
/// </summary>
public class Port
{
    /// <summary>
    /// Gets or sets the name of the port.
    /// </summary>
    public SingleTaldeVikPortName Name { get; set; } = default!;

    /// <summary>
    /// Gets or sets a value indicating whether the port is a dual homing port.
    /// </summary>
    public bool IsDualHomingPort { get; set; }
}

/// <summary>
/// Represents the status of an entity.
/// </summary>
public class Status
{
    /// <summary>
    /// Gets or sets the configuration.
    /// </summary>
    public Configuration Configuration { get; set; } = default!;

    /// <summary>
    /// Gets or sets the list of available ports.
    /// </summary>
    public IList<Port> AvailablePorts { get; set; } = default!;
}
