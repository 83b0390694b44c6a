namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_1_6.AST
{
    using System.Collections.Generic;

    /// <summary>
    /// Data model of all topology files from Version 1.6
    /// </summary>
    public class Project
    {
        public IList<Setting> Settings { get; set; }
        public IDictionary<int, Device> Devices { get; set; }
        public IList<Connection> Connections { get; set; }
        /// <summary>
        /// Keys are expected to match Devices keys so each device gets a diagram position.
        /// </summary>
        public IDictionary<int, Layout> Layouts { get; set; }
    }
}
