/*
 * Writes a Windows shortcut file through the COM ShellLink object by setting the target program
 * plus an optional description and arguments, then saving it through IPersistFile.
 */
using System;
using System.Runtime.InteropServices.ComTypes;

namespace DorroZa.ApplicationServices.Shortcut
{
    public class Service : IService
    {
        public void CreateShortcut(string sourceProgram, string arguments, string description, string targetLinkFile)
        {
            if (sourceProgram == null)
                throw new ArgumentNullException(nameof(sourceProgram));
            if (targetLinkFile == null)
                throw new ArgumentNullException(nameof(targetLinkFile));

            var link = (IShellLink)new ShellLink();
            // A null description or null arguments leaves that property unset on the link.
            if (description != null)
                link.SetDescription(description);
            link.SetPath(sourceProgram);
            if (arguments != null)
                link.SetArguments(arguments);
            ((IPersistFile)link).Save(targetLinkFile, false);
        }
    }
}
