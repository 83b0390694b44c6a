namespace DorroZa.Syslog
{
    /// <summary>
    /// Syslog facility, the priority value divided by 8 (RFC 3164 and RFC 5424 number them 0 to 23).
    /// </summary>
    public enum Facility
    {
        Kernel = 0,
        User = 1,
        Mail = 2,
        System = 3,
        Security = 4,
        Syslog = 5,
        Printer = 6,
        News = 7,
        Uucp = 8,
        Clock = 9,
        Authorization = 10,
        Ftp = 11,
        Ntp = 12,
        LogAudit = 13,
        LogAlert = 14,
        ClockDaemon = 15,
        Local0 = 16,
        Local1 = 17,
        Local2 = 18,
        Local3 = 19,
        Local4 = 20,
        Local5 = 21,
        Local6 = 22,
        Local7 = 23,
        Unknown = 24
    }
}
