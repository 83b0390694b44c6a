namespace DorroZa.Services.TaldeVik.Fdb;

/// <summary>
/// What a port leads to: another vendor device (trunk), end hosts (access), nothing learned
/// (unused), no link at all (non-connected), or a port already carrying a MAC filter.
/// </summary>
public enum ConnectionMode
{
    Unused,
    Access,
    Trunk,
    NonConnected,
    MacFilter
}
