/*
 * Builds a LogicCore over the given Graph instance itself, not over a copy.
 */
namespace DorroZa.Gui.ViewModels.LogicalNetwork
{
    public class LogicCoreFactory : ILogicCoreFactory
    {
        public ILogicCore Create(IGraph graph)
        {
            return new LogicCore(graph.AsBidirectionalGraph());
        }
    }
}
