/*
 * Creates a physical network for a project, which is annotated as non-null.
 */
using JetBrains.Annotations;

namespace DorroZa.Models.PhysicalNetwork
{
    public interface INetworkFactory
    {
        INetwork Create([Escape, NotNull] IProject project);
    }
}
