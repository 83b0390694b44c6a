/*
 * Serializable event logging options: an on/off switch, a number of lines per CSV file and an
 * export directory.
 */
using System;

namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_2_1.AST
{
    [Serializable]
    public class EventLoggingSettings
    {
        public Boolean Enabled { get; set; }
        public Int32 LinesPerCsvFile { get; set; }
        public String ExportDirectoryPath { get; set; }
    }
}
