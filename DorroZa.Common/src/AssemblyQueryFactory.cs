/*
 * Wraps the given assembly in a new AssemblyQuery on each call.
 */
using System.Reflection;

namespace DorroZa.Common
{
    public class AssemblyQueryFactory : IAssemblyQueryFactory
    {
        public IAssemblyQuery Create(Assembly assembly)
        {
            return new AssemblyQuery(assembly);
        }
    }
}
