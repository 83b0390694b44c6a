/*
 * Ping outcome: reply received, timed out, or failed with an error.
 */
namespace DorroZa.Services
{
    public enum PingStatus
    {
        Ok,
        Timeout,
        Error
    }
}
