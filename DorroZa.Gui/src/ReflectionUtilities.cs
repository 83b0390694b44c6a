using System;
using System.IO;
using System.Reflection;

namespace DorroZa.Gui
{
    public static class ReflectionUtilities
    {
        /// <summary>
        /// Loads the assembly file from the folder and creates the named type with its parameterless
        /// constructor.
        /// </summary>
        public static object CreateObjectDynamically(string assemblyFileName, string typeName, string directory)
        {
            if (assemblyFileName == null) throw new ArgumentNullException(nameof(assemblyFileName));
            if (typeName == null) throw new ArgumentNullException(nameof(typeName));
            if (directory == null) throw new ArgumentNullException(nameof(directory));

            var assembly = Assembly.LoadFrom(Path.Combine(directory, assemblyFileName));
            return Activator.CreateInstance(assembly.GetType(typeName, true));
        }
    }
}
