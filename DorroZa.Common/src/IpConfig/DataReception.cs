/*
 * Pairs a received byte payload with the network interface it arrived on, storing both as given
 * for later consumers.
 */
using System.Net.NetworkInformation;

namespace DorroZa.Common.IpConfig
{
    public class DataReception
    {
        public DataReception(INetworkInterface networkInterface, byte[] data)
        {
            NetworkInterface = networkInterface;
            Data = data;
        }

        public INetworkInterface NetworkInterface { get; }
        public byte[] Data { get; }
    }
}
