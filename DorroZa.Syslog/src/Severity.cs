namespace DorroZa.Syslog
{
    /// <summary>
    /// Syslog severity, the low three bits of the priority value (RFC 3164 and RFC 5424).
    /// </summary>
    public enum Severity
    {
        Emergency = 0,
        Alert = 1,
        Critical = 2,
        Error = 3,
        Warning = 4,
        Notice = 5,
        Informational = 6,
        Debug = 7
    }
}
