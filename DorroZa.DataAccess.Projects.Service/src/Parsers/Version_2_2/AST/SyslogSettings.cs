/*
 * Syslog options: an enable flag and a count of lines to retain.
 */
using System;

namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_2_2.AST
{
    [Serializable]
    public class SyslogSettings
    {
        public bool IsEnabled { get; set; }
        public int LineRetainCount { get; set; }
    }
}
