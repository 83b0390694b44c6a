/*
 * Resolves an IPv4 address to a MAC address through the Windows SendARP call in iphlpapi.dll.
 * Errors are reported to the injected log4net logger. Resolve returns a MacAddress on success and
 * null on any failure, after logging either the error name or the raw return code.
 */
using System;
using System.Net;
using System.Runtime.InteropServices;
using log4net;
using DorroZa.Common;

namespace DorroZa.Services
{
    public class ArpClient : IArpClient {
        private readonly ILog m_log;

        [DllImport("iphlpapi.dll", EntryPoint = "SendARP")]
        private static extern int SendARP(uint dstIp, uint srcIp, byte[] macAddrBuff, ref int addrLen);

        public ArpClient(ILog log)
        {
            if (log == null)
            {
                throw new ArgumentNullException("log");
            }
            m_log = log;
        }

        public MacAddress Resolve(IPAddress ipAddress)
        {
            // GetAddressBytes gives the bytes in network order, and BitConverter packs them in
            // machine order, so the uint's bytes stay in the order SendARP receives.
            var dstIp = BitConverter.ToUInt32(ipAddress.GetAddressBytes(), 0);
            // SendARP fills this six-byte buffer, and macAddrBuffSize is passed by ref so the call
            // can write back the length it used.
            var macAddr = new byte[6];
            var macAddrBuffSize = macAddr.Length;

            var retVal = SendARP(dstIp, 0, macAddr, ref macAddrBuffSize);
            switch (retVal)
            {
                case 0: // No error
                    return new MacAddress(macAddr);
                case 67:
                    m_log.ErrorFormat("SendARP returned ERROR_BAD_NET_NAME for {0}", ipAddress);
                    break;
                case 1168:
                    m_log.ErrorFormat("SendARP returned ERROR_NOT_FOUND for {0}", ipAddress);
                    break;
                case 50:
                    m_log.ErrorFormat("SendARP returned ERROR_NOT_SUPPORTED for {0}", ipAddress);
                    break;
                case 31:
                    m_log.ErrorFormat("SendARP returned ERROR_GEN_FAILURE for {0}", ipAddress);
                    break;
                default:
                    m_log.ErrorFormat("SendARP returned error code {0} for {1}", retVal, ipAddress);
                    break;
            }
            // Every nonzero return code falls through to here after logging, so callers must check
            // for null.
            return null;
        }
    }
}
