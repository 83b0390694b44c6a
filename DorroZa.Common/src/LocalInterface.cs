/*
 * Keeps a snapshot of the machine's adapters that are up and have a six-byte physical address,
 * each with its IPv4 non-loopback addresses, and refreshes it whenever the operating system
 * reports an address change. Each refresh replaces the whole list. Enumerate and the change event
 * always hand out a copy, so callers never hold the live list. Dispose detaches from the static
 * system event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using log4net;
using System.Net.NetworkInformation;

namespace DorroZa.Common {
    /// <inheritdoc />
    public class LocalInterface : ILocalInterface {
        private readonly ILog m_log;

        private List<InterfaceDescriptor> m_interfaces = new List<InterfaceDescriptor> ();
        private readonly object m_lock = new object();

        /// <summary>
        /// Initializes a new instance of the <see cref="LocalInterface"/> class.
        /// </summary>
        /// <param name="log">The log.</param>
        /// <exception cref="ArgumentNullException"><paramref name="log"/> is <b>null</b>.</exception>
        public LocalInterface (ILog log) {
            if (log == null) {
                throw new ArgumentNullException (nameof (log));
            }

            m_log = log;

            // Subscribing before the first scan means that a change arriving during construction
            // still triggers a refresh. Because the event is static, it keeps this instance
            // reachable until Dispose unsubscribes.
            NetworkChange.NetworkAddressChanged += OnNetworkAddressChanged;
            UpdateInterfaceList();
        }

        private void OnNetworkAddressChanged(object sender, EventArgs e) {
            try {
                lock(m_lock) {
                    UpdateInterfaceList();
                    // Raised under the lock with a copy of the list. If the refresh throws, the
                    // event is not raised and the previous list stays in place. Exceptions from
                    // handlers are caught and logged as well.
                    ChangeEvent?.Invoke(m_interfaces.ToList());
                }
            }
            catch(Exception ex) {
                m_log.Error("Failed to update interface list", ex);
            }
        }

        /// <inheritdoc />
        public IEnumerable<InterfaceDescriptor> Enumerate() {
            lock(m_lock) {
                return m_interfaces.ToList();
            }
        }

        /// <inheritdoc />
        public event Action<IList<InterfaceDescriptor>> ChangeEvent;

        /// <summary>
        /// Disposes this instance.
        /// </summary>
        public void Dispose() {
            NetworkChange.NetworkAddressChanged -= OnNetworkAddressChanged;
        }

        void UpdateInterfaceList() {
            // An adapter that has only IPv6 or loopback addresses is still listed, with an empty
            // Addresses array. PhysicalLayer is always set to Unknown here.
            m_interfaces = System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces().Where(adapter => adapter.OperationalStatus == OperationalStatus.Up && IsValidMacAddress(adapter.GetPhysicalAddress()))
                .Select(adapter => new InterfaceDescriptor {
                    PhysicalLayer = PhysicalLayer.Unknown,
                    Addresses = adapter.GetIPProperties().UnicastAddresses.Where(ip => ip.Address.AddressFamily == AddressFamily.InterNetwork && !IPAddress.IsLoopback(ip.Address)).Select(ip => new CidrAddress(ip.Address, ip.IPv4Mask)).ToArray(),
                    Name = adapter.Name,
                    AdapterDescription = adapter.Description,
                    Mac = new MacAddress(adapter.GetPhysicalAddress().GetAddressBytes())
                }).ToList();
        }

        private bool IsValidMacAddress(PhysicalAddress physicalAddress) {
            return physicalAddress.GetAddressBytes().Length == 6;
        }
    }
}
