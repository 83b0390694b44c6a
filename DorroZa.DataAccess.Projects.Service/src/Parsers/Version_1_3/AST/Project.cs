/*
 * Root holder: settings and connections as lists, devices and layouts keyed by int; all four start
 * null.
 */
using System.Collections.Generic;

namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_1_3.AST
{
    public class Project
    {
        public IList<Setting> Settings { get; set; }
        public IDictionary<int, Device> Devices { get; set; }
        public IList<Connection> Connections { get; set; }
        public IDictionary<int, Layout> Layouts { get; set; }
    }
}
