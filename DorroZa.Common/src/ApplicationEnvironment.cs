/*
 * Reports the application's executable path, taken from the Location of the assembly given at
 * construction. A null assembly is rejected at once.
 */
using System;
using System.Reflection;

namespace DorroZa.Common
{
    public class ApplicationEnvironment : IApplicationEnvironment
    {
        public ApplicationEnvironment(Assembly entryAssembly)
        {
            if (entryAssembly is null)
            {
                throw new ArgumentNullException(nameof(entryAssembly));
            }

            ApplicationExecutablePath = entryAssembly.Location;
        }


        public string ApplicationExecutablePath { get; }
    }
}
