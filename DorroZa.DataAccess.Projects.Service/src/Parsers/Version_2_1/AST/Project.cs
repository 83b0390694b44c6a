/*
 * Serializable root holding the project's network and its settings.
 */
using System;

namespace DorroZa.DataAccess.Projects.Service.Parsers.Version_2_1.AST
{
    [Serializable]
    public class Project
    {
        public Network Network { get; set; }
        public ProjectSettings Settings { get; set; }
    }
}
