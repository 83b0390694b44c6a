
/*
 * Builds a LogicCore over the bidirectional graph behind the given IGraph.
 */
namespace DorroZa.Gui.ViewModels.PhysicalNetwork
{
  public class LogicCoreFactory : ILogicCoreFactory
  {
    public ILogicCore Create(IGraph graph)
    {
      return new LogicCore(graph.AsBidirectionalGraph());
    }
  }
}
