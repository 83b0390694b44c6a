/*
 * Holds a CLI context path; a null path is rejected when it is constructed.
 */
using System;

namespace DorroZa.Cli.Client
{
    public class Context
        : IContext
    {
        public Context(string path)
        {
            if (path == null) throw new ArgumentNullException("path");

            Path = path;
        }

        public string Path { get; }
    }
}
