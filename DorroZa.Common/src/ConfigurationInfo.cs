namespace DorroZa.Common
{
    public class ConfigurationInfo
    {
        /// <summary>
        /// Path passed to the file system service when the backup is read.
        /// </summary>
        public string File { get; set; }
        public string Label { get; set; }
    }
}
