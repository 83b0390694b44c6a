/*
 * Groups a project's settings, connections, and integer-keyed devices and layouts; each collection
 * is null until assigned.
 */
using System.Collections.Generic;

namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_1_1.AST
{
    public class Project
    {
        public IList<Setting> Settings { get; set; }
        public IDictionary<int, Device> Devices { get; set; }
        public IList<Connection> Connections { get; set; }
        public IDictionary<int, Layout> Layouts { get; set; }
    }
}
