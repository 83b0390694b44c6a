/*
 * The root of a version 1.0 syntax tree. Settings and connections are kept as lists, and devices
 * and layouts as dictionaries with integer keys.
 */
namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_1_0.AST
{
    using System.Collections.Generic;

    public class Project
    {
        public IList<Setting> Settings { get; set; }

        public IDictionary<int, Device> Devices { get; set; }
        public IList<Connection> Connections { get; set; }

        public IDictionary<int, Layout> Layouts { get; set; }
    }
}
