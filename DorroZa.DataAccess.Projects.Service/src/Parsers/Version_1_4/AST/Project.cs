/*
 * Root of the parsed tree. Settings and connections are lists, and devices and layouts are
 * int-keyed dictionaries. Each property is settable and has no default, so any of them may be
 * null.
 */
using System.Collections.Generic;

namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_1_4.AST
{
    public class Project
    {
        public IList<Setting> Settings { get; set; }
        public IDictionary<int, Device> Devices { get; set; }
        public IList<Connection> Connections { get; set; }
        public IDictionary<int, Layout> Layouts { get; set; }
    }
}
