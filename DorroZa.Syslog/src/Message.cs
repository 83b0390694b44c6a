/*
 * Immutable syslog message built by MessageParser, with each field set once in the constructor and
 * exposed through IMessage.
 */
namespace DorroZa.Syslog
{
    public class Message : IMessage
    {
        public Message (Facility facility, Severity severity, Timestamp timestamp, string hostname, Application application, string text)
        {
            this.Facility = facility;
            this.Severity = severity;
            this.Timestamp = timestamp;
            Hostname = hostname;
            this.Application = application;
            Text = text;
        }

        public Facility Facility { get; }
        public Severity Severity { get; }
        public Timestamp Timestamp { get; }
        public string Hostname { get; }
        public Application Application { get; }
        public string Text { get; }

        public override string ToString ()
        {
            // Timestamp, hostname and application are null when the parser found no header, so
            // each gets a placeholder; a null text prints as empty.
            return string.Format ("{0}, {1}, {2}, {3}, {4}, {5}", Facility, Severity, this.Timestamp?.ToString () ?? "<no ts>", Hostname ?? "<no hostname>", this.Application?.ToString () ?? "<no app>", Text);
        }
    }
}
