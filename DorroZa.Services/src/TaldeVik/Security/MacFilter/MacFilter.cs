using System.Collections.Generic;
using DorroZa.Common;

namespace DorroZa.Services.TaldeVik.Security.MacFilter;

/// <summary>
/// Represents a MAC filter that maps port names to lists of MAC address wildcards.
/// </summary>
public class MacFilter
{
    /// <summary>
    /// Gets or sets the dictionary of MAC filters per port.
    /// </summary>
    public IDictionary<SingleTaldeVikPortName, List<MacAddressWildcard>> MacFiltersPerPort { get; set; }

    /// <summary>
    /// Initializes a new instance of the <see cref="MacFilter"/> class.
    /// </summary>
    public MacFilter()
    {
        // Starts empty so callers can add to it at once; a port with no allowed addresses has no
        // key at all.
        MacFiltersPerPort = new Dictionary<SingleTaldeVikPortName, List<MacAddressWildcard>>();
    }
}
