/*
 * Builds an IAssemblyQuery for a given reflection Assembly.
 */
using System.Reflection;

namespace DorroZa.Common
{
    public interface IAssemblyQueryFactory
    {
        IAssemblyQuery Create(Assembly assembly);
    }
}
