/*
 * Sends one ICMP echo through the Windows IP Helper API and reports whether a reply arrived. Ping
 * opens an ICMP handle and calls IcmpSendEcho with an empty payload and a TTL of 255. The answer
 * is read into a reply structure laid out to match the native ICMP_ECHO_REPLY. The handle is
 * closed in finally, so it is released even when the call throws.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Net;
using System.Runtime.InteropServices;

namespace DorroZa.Services
{
    public class PingClient : IPingClient
    {
        [DllImport("iphlpapi.dll", SetLastError = true)]
        [SuppressMessage("Microsoft.Usage", "CA2205:UseManagedEquivalentsOfWin32Api", Justification = "This is native interop")]
        private static extern Int32 IcmpSendEcho(IntPtr icmpHandle, Int32 destinationAddress,
            [MarshalAs(UnmanagedType.LPStr)]String requestData, Int16 requestSize, ref IcmpOptions requestOptions,
            ref IcmpEchoReply replyBuffer, Int32 replySize, Int32 timeout);

        [DllImport("iphlpapi.dll", SetLastError = true)]
        [SuppressMessage("Microsoft.Usage", "CA2205:UseManagedEquivalentsOfWin32Api", Justification = "This is native interop")]
        private static extern IntPtr IcmpCreateFile();

        [DllImport("iphlpapi.dll", SetLastError = true)]
        [SuppressMessage("Microsoft.Usage", "CA2205:UseManagedEquivalentsOfWin32Api", Justification = "This is native interop")]
        private static extern Boolean IcmpCloseHandle(IntPtr handle);

        /// <summary>
        /// BitConverter packs the four address bytes in memory order, which on a little-endian
        /// machine keeps them in the network order the API expects; the timeout is truncated to
        /// whole milliseconds.
        /// </summary>
        public bool Ping(IPAddress ipAddress, TimeSpan timeout)
        {
            var icmpHandle = IcmpCreateFile();
            try
            {
                var options = new IcmpOptions { Ttl = 255 };
                var data = "";
                var reply = new IcmpEchoReply();

                // Ping the specified address...
                var ret = IcmpSendEcho(
                    icmpHandle,
                    BitConverter.ToInt32(ipAddress.GetAddressBytes(), 0),
                    data, (Int16)(data.Length),
                    ref options,
                    ref reply,
                    Marshal.SizeOf(reply),
                    (Int32) timeout.TotalMilliseconds);
                // IcmpSendEcho returns the number of replies it wrote, so zero means none arrived.
                // Status 0 is IP_SUCCESS, which rules out replies such as destination unreachable.
                return ret != 0 && reply.Status == 0;
            }
            finally
            {
                IcmpCloseHandle(icmpHandle);
            }
        }

        #region Native declarations

        // https://docs.microsoft.com/en-gb/windows/desktop/api/ipexport/ns-ipexport-tagicmp_echo_repl
        private struct IcmpEchoReply
        {
            public Int32 Address;
            public Int32 Status;
            public Int32 RoundTripTime;
            public Int16 DataSize;
            public Int16 Reserved;
            public IntPtr DataPtr;
            public IcmpOptions Options;

            /// <summary>
            /// The fixed 250-character field gives the reply room for echoed data, and
            /// Marshal.SizeOf(reply), which counts it, is passed as the reply size.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 250)]
            public String Data;
        }

        // https://docs.microsoft.com/en-gb/windows/desktop/api/ipexport/ns-ipexport-tagip_option_information
        private struct IcmpOptions
        {
            public Byte Ttl;
            public Byte Tos;
            public Byte Flags;
            public Byte OptionsSize;
            public IntPtr OptionsData;
        }
        #endregion
    }
}
