/*
 * QuikGraph bidirectional graph of node and connection view models that also serves as IGraph. Its
 * interface members are explicit and forward to the inherited ones; Clear additionally raises
 * Cleared.
 */
using QuikGraph;
using DorroZa.Gui.ViewModels.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.PhysicalNetwork
{
  public class Graph : BidirectionalGraph<INetworkNodeViewModel, IConnectionViewModel>, IGraph
  {
    public BidirectionalGraph<INetworkNodeViewModel, IConnectionViewModel> AsBidirectionalGraph()
    {
      // Returns this same instance, not a copy, so changes through either reference affect the one
      // graph.
      return this;
    }

    #region IGraph methods

    /// <summary>
    /// QuikGraph's graph has no Cleared event; it is raised when the graph is cleared through IGraph.
    /// </summary>
    public event System.EventHandler Cleared;

    void IGraph.Clear()
    {
      Clear();
      // Raised only after the base clear, so handlers see an empty graph. Calling Clear on the
      // class directly, not through IGraph, raises nothing.
      Cleared?.Invoke(this, System.EventArgs.Empty);
    }

    void IGraph.MergeVertex(INetworkNodeViewModel v,
      EdgeFactory<INetworkNodeViewModel, IConnectionViewModel> edgeFactory) => MergeVertex(v, edgeFactory);

    void IGraph.MergeVertexIf(VertexPredicate<INetworkNodeViewModel> vertexPredicate,
      EdgeFactory<INetworkNodeViewModel, IConnectionViewModel> edgeFactory) =>
        MergeVerticesIf(vertexPredicate, edgeFactory);

    BidirectionalGraph<INetworkNodeViewModel, IConnectionViewModel> IGraph.Clone() => Clone();

    int IGraph.EdgeCapacity
    {
      get
      {
        return EdgeCapacity;
      }
      set
      {
        EdgeCapacity = value;
      }
    }

    #endregion
  }
}
