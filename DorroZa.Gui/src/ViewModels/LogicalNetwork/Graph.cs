/*
 * A QuikGraph bidirectional graph of node and connection view models that serves IGraph. Most
 * members forward to the base graph, and it adds a Cleared event that is raised only when clearing
 * goes through IGraph.
 */
using QuikGraph;

namespace DorroZa.Gui.ViewModels.LogicalNetwork
{
    public class Graph : BidirectionalGraph<INodeViewModel, IConnectionViewModel>, IGraph
    {
        public BidirectionalGraph<INodeViewModel, IConnectionViewModel> AsBidirectionalGraph()
        {
            // Returns this same instance, not a copy, so anything built on the result works on
            // this graph.
            return this;
        }

        /// <summary>
        /// QuikGraph's graph has no Cleared event; it is raised when the graph is cleared through
        /// IGraph.
        /// </summary>
        public event System.EventHandler Cleared;

        void IGraph.Clear()
        {
            Clear();
            // Raised after the base Clear, so handlers already see an empty graph.
            Cleared?.Invoke(this, System.EventArgs.Empty);
        }

        void IGraph.MergeVertex(INodeViewModel v, EdgeFactory<INodeViewModel, IConnectionViewModel> edgeFactory)
        {
            base.MergeVertex(v, edgeFactory);
        }

        void IGraph.MergeVertexIf(VertexPredicate<INodeViewModel> vertexPredicate, EdgeFactory<INodeViewModel, IConnectionViewModel> edgeFactory)
        {
            // Forwards to the plural base method, which merges every vertex that matches the
            // predicate.
            base.MergeVerticesIf(vertexPredicate, edgeFactory);
        }

        BidirectionalGraph<INodeViewModel, IConnectionViewModel> IGraph.Clone()
        {
            return base.Clone();
        }

        int IGraph.EdgeCapacity
        {
            get { return base.EdgeCapacity; }
            set { base.EdgeCapacity = value; }
        }
    }
}
