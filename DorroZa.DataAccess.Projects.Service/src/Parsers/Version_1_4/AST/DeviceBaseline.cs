namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_1_4.AST
{
    /// <summary>
    /// Holds the stored baseline text for a device, which may be null.
    /// </summary>
    public class DeviceBaseline
    {
        public string BackupBaseline { get; set; }
    }
}
