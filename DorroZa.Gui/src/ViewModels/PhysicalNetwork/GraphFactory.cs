/*
 * Returns a new, empty Graph on each call, typed as IGraph.
 */
using DorroZa.Gui.ViewModels.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.PhysicalNetwork
{
  public class GraphFactory : IGraphFactory
  {
    public IGraph Create()
    {
      return new Graph();
    }
  }
}
