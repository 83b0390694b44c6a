using DorroZa.Common;

namespace DorroZa.Services.TaldeVik.Security.PortAccess8021x;

/// <summary>
/// A port of a VLAN as seen by 802.1X: whether it can take part and whether it is excluded.
/// </summary>
public class Port
{
    public SingleTaldeVikPortName PortName { get; set; } = default!;

    public bool IsAvailable { get; set; }

    public bool IsExcluded { get; set; }
}
