/*
 * Holds what a scan learned about one switch port: its name, connection mode, enabled flag and the
 * MAC address wildcards seen on it.
 */
using System;
using System.Collections.Generic;
using DorroZa.Common;
using DorroZa.Services.TaldeVik.Fdb;

namespace DorroZa.ApplicationServices.Security.MacFilters
{
    public class ScannedPort
    {
        public ScannedPort(SingleTaldeVikPortName portName, ISet<MacAddressWildcard> fdbAddresses, ConnectionMode connectionMode, bool isEnabled)
        {
            if (portName == null) throw new ArgumentNullException(nameof(portName));
            if (fdbAddresses == null) throw new ArgumentNullException(nameof(fdbAddresses));

            // The given set is stored as is, not copied, and the scanning service adds addresses
            // to it across sweeps.
            ScannedAddresses = fdbAddresses;
            ConnectionMode = connectionMode;
            IsEnabled = isEnabled;

            PortName = portName;
        }

        public SingleTaldeVikPortName PortName { get; }
        public ISet<MacAddressWildcard> ScannedAddresses { get; }
        public ConnectionMode ConnectionMode { get; }
        public bool IsEnabled { get; set; }
    }
}
