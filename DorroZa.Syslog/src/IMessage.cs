/*
 * Read-only view of one parsed syslog message, the unit passed from parser to consumers.
 */
namespace DorroZa.Syslog
{
    public interface IMessage
    {
        Facility Facility { get; }
        Severity Severity { get; }
        Timestamp Timestamp { get; }
        string Hostname { get; }
        Application Application { get; }
        string Text { get; }
    }
}
