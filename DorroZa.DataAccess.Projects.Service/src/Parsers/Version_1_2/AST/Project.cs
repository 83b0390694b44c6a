/*
 * Root of the parsed tree, gathering settings, devices, connections and layouts. No collection is
 * created here, so each one starts null.
 */
using Microsoft.Win32.SafeHandles;
using System.Collections.Generic;

namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_1_2.AST
{
    public class Project
    {
        public IList<Setting> Settings { get; set; }
        public IDictionary<int, Device> Devices { get; set; }
        public IList<Connection> Connections { get; set; }
        public IDictionary<int, Layout> Layouts { get; set; }
    }
}
