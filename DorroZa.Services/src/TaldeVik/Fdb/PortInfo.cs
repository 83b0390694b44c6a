/*
 * Pairs a port's connection mode with a set of MAC address wildcards, created through three
 * factories that differ only in mode.
 */
using System.Collections.Generic;

namespace DorroZa.Services.TaldeVik.Fdb;
using DorroZa.Common;
public class PortInfo
{
    public ConnectionMode ConnectionMode { get; set; }

    public HashSet<MacAddressWildcard> Addresses { get; set; }

    /// <summary>
    /// Each call builds a new instance with its own empty set, so ports never share one address
    /// collection.
    /// </summary>
    public static PortInfo Trunk()
    {
        return new PortInfo { ConnectionMode = Fdb.ConnectionMode.Trunk, Addresses = new HashSet<MacAddressWildcard>() };
    }

    public static PortInfo Access()
    {
        return new PortInfo { ConnectionMode = Fdb.ConnectionMode.Access, Addresses = new HashSet<MacAddressWildcard>() };
    }

    public static PortInfo Unused()
    {
        return new PortInfo { ConnectionMode = Fdb.ConnectionMode.Unused, Addresses = new HashSet<MacAddressWildcard>() };
    }
}
