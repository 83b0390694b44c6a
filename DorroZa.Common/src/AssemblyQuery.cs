using System;
using System.IO;
using System.Reflection;

namespace DorroZa.Common
{
    public class AssemblyQuery : IAssemblyQuery
    {
        private readonly Assembly m_assembly;


        public AssemblyQuery(Assembly assembly)
        {
            if (assembly is null)
            {
                throw new ArgumentNullException(nameof(assembly));
            }

            m_assembly = assembly;
        }


        public string InformationalVersion => this.GetAttribute<AssemblyInformationalVersionAttribute>().InformationalVersion;

        public string Company => this.GetAttribute<AssemblyCompanyAttribute>().Company;

        public string Product => this.GetAttribute<AssemblyProductAttribute>().Product;

        public string Copyright => this.GetAttribute<AssemblyCopyrightAttribute>().Copyright;


        public Stream GetManifestResourceStream(string resourceName)
        {
            return m_assembly.GetManifestResourceStream(resourceName);
        }


        /// <summary>
        /// Only attributes applied to the assembly itself are considered, and the result is null
        /// when the assembly has none of type T.
        /// </summary>
        private T GetAttribute<T>() where T : Attribute
        {
            return (T)Attribute.GetCustomAttribute(m_assembly, typeof(T), false);
        }
    }
}
