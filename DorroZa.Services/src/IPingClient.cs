/*
 * Declares a ping that returns whether it succeeded within the timeout.
 */
using System.Net;

namespace DorroZa.Services
{
    public interface IPingClient
    {
        bool Ping(IPAddress ipAddress, System.TimeSpan timeout);
    }
}
