/*
 * Declares resolving an IP address to its MAC address.
 */
using System.Net;
using DorroZa.Common;

namespace DorroZa.Services
{
    public interface IArpClient
    {
        MacAddress Resolve(IPAddress ipAddress);
    }
}
