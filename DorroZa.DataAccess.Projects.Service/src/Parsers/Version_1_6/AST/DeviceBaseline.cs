/*
 * Holds a single BackupBaseline string, referenced from Device.Baseline.
 */
namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_1_6.AST
{
    public class DeviceBaseline
    {
        public string BackupBaseline { get; set; }
    }
}
