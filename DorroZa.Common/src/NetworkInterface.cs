using System;
using SharpPcap.LibPcap;

namespace DorroZa.Common {
    /// <inheritdoc />
    public class NetworkInterface : INetworkInterface {
        /// <summary>
        /// Initializes a new instance of the <see cref="NetworkInterface"/> class.
        /// </summary>
        /// <param name="device">The device.</param>
        /// <param name="localAddress">The local address.</param>
        /// <exception cref="ArgumentNullException"><paramref name="device"/> is <b>null</b>.</exception>
        /// <exception cref="ArgumentNullException"><paramref name="localAddress"/> is <b>null</b>.</exception>
        public NetworkInterface(LibPcapLiveDevice device, CidrAddress localAddress) {
            if (device == null) {
                throw new ArgumentNullException(nameof(device));
            }

            if (localAddress == null) {
                throw new ArgumentNullException(nameof(localAddress));
            }

            // The device and the local address are kept together so that capture code knows which
            // IPv4 address it is sending from.
            Device = device;
            LocalAddress = localAddress;
        }

        /// <inheritdoc />
        public LibPcapLiveDevice Device { get; }

        /// <inheritdoc />
        public CidrAddress LocalAddress { get; }
        }
}
