/*
 * Plain serializable event logging options: an on/off flag, how many lines go in each CSV file,
 * and an export directory.
 */
using System;

namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_2_2.AST
{
    [Serializable]
    public class EventLoggingSettings
    {
        public bool Enabled { get; set; }
        public int LinesPerCsvFile { get; set; }
        public string ExportDirectoryPath { get; set; }
    }
}
