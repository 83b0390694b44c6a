using System.Collections.Generic;
using DorroZa.Common;

namespace DorroZa.Services.TaldeVik.Fdb;

/// <summary>
/// Represents the forwarding database information for a device.
/// </summary>
public class ForwardingDatabaseDeviceInfo
{
    /// <summary>
    /// Initializes a new instance of the <see cref="ForwardingDatabaseDeviceInfo"/> class.
    /// </summary>
    public ForwardingDatabaseDeviceInfo()
    {
        // Starts empty so Scan can add entries with no null check; a device with no trunks or
        // learned addresses gives an empty list.
        Entries = new List<FdbPortDetail>();
    }

    /// <summary>
    /// Gets or sets the list of forwarding database entries.
    /// </summary>
    public IList<FdbPortDetail> Entries { get; set; }

    /// <summary>
    /// Represents the details of a forwarding database port.
    /// </summary>
    public class FdbPortDetail
    {
        /// <summary>
        /// Gets or sets the interface index of the port.
        /// </summary>
        public uint IfIndex { get; set; }

        /// <summary>
        /// Gets or sets the FDB (Forwarding Database) addresses associated with the port.
        /// </summary>
        public List<MacAddressWildcard> FdbAddresses { get; set; }

        /// <summary>
        /// Gets or sets the connection mode of the port.
        /// </summary>
        public ConnectionMode ConnectionMode { get; set; }
    }
}
