/*
 * Gives an order for visiting an undirected graph's vertices, depth-first over a spanning forest
 * instead of the full graph, so each vertex reachable from the start appears once. Both public
 * entry points call TraverseSpanningTree. It first builds the forest with Kruskal's algorithm,
 * with the optional filter only steering which edges are preferred, and then walks the forest
 * recursively from the start node. The result is a list that is fully built before it is returned,
 * holding only vertices that the forest connects to the start node.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using QuikGraph;
using QuikGraph.Algorithms.MinimumSpanningTree;
using DorroZa.Common;

namespace DorroZa.Common
{
	public static class GraphExtensions
	{
		public static IEnumerable<TVertex> TraverseSpanningTreePreOrder<TVertex, TEdge>(this IUndirectedGraph<TVertex, TEdge> graph, TVertex startNode, Func<TEdge, bool> edgeFilter = null)
			where TEdge : IEdge<TVertex>
		{
			return TraverseSpanningTree(graph, startNode, Order.Pre, edgeFilter);
		}

		public static IEnumerable<TVertex> TraverseSpanningTreePostOrder<TVertex, TEdge>(this IUndirectedGraph<TVertex, TEdge> graph, TVertex startNode, Func<TEdge, bool> edgeFilter = null)
			where TEdge : IEdge<TVertex>
		{
			return TraverseSpanningTree(graph, startNode, Order.Post, edgeFilter);
		}

		enum Order
		{
			Pre,
			Post
		}

		static IEnumerable<TVertex> TraverseSpanningTree<TVertex, TEdge>(this IUndirectedGraph<TVertex, TEdge> graph, TVertex startNode, Order order, Func<TEdge, bool> edgeFilter)
			where TEdge : IEdge<TVertex>
		{
			var spanningForest = MakeSpanningForest(graph, edgeFilter);
			return DfsTraverse(spanningForest, startNode, order);
		}

		static UndirectedGraph<TVertex, TEdge> MakeSpanningForest<TVertex, TEdge>(IUndirectedGraph<TVertex, TEdge> graph, Func<TEdge, bool> edgeFilter)
			where TEdge : IEdge<TVertex>
		{
			// Kruskal takes the cheapest edges first, so edges the filter accepts (weight 1) win
			// over rejected ones (weight 1000). A rejected edge still enters the forest when it is
			// the only link between two components. With a null filter, every edge weighs 1.
			var spanningTreeAlgorithm = new KruskalMinimumSpanningTreeAlgorithm<TVertex, TEdge>(
				graph,
				e => (edgeFilter != null && !edgeFilter(e)) ? 1000 : 1);

			// Every vertex is copied in, even isolated ones, so a start node with no kept edges is
			// still present and the walk returns just that node.
			var spanningTree = new UndirectedGraph<TVertex, TEdge>(false);
			spanningTree.AddVertexRange(graph.Vertices);
			// TreeEdge fires for each edge Kruskal keeps, so the handler must be attached before
			// Compute runs.
			spanningTreeAlgorithm.TreeEdge += edge => spanningTree.AddEdge(edge);

			spanningTreeAlgorithm.Compute();

			return spanningTree;
		}

		static IEnumerable<TVertex> DfsTraverse<TVertex, TEdge>(UndirectedGraph<TVertex, TEdge> spanningTree, TVertex startNode, Order order)
			where TEdge : IEdge<TVertex>
		{
			var dfsList = new List<TVertex>();
			// A fresh visited set for each call keeps separate traversals independent.
			DfsTraverseTree(spanningTree, startNode, new HashSet<TVertex>(), dfsList, order);
			return dfsList;
		}

		static void DfsTraverseTree<TVertex, TEdge>(UndirectedGraph<TVertex, TEdge> spanningForest, TVertex node, ISet<TVertex> visited, IList<TVertex> dfsList, Order order)
			where TEdge : IEdge<TVertex>
		{
			// A forest has no cycles, but each edge is seen from both ends, so this check stops
			// the walk from going back to the parent.
			if (visited.Contains(node))
				return;

			if (order == Order.Pre)
				dfsList.Add(node);

			visited.Add(node);

			foreach (var adjacent in spanningForest.AdjacentEdges(node))
			{
				// The graph that is passed in is undirected, so because this is an undirected
				// graph, adjacent edges might be easier viewed as incoming edges, so we can't blindly
				// recurse on adjacent.Target, like you would for a DAG.
				var otherNode = System.Collections.Generic.EqualityComparer<TVertex>.Default.Equals(adjacent.Source, node) ? adjacent.Target : adjacent.Source;
				// Example: forest edges A–B and B–C, start at B. Pre-order gives B, A, C and
				// post-order gives A, C, B. The child order follows the order of AdjacentEdges.
				DfsTraverseTree(spanningForest, otherNode, visited, dfsList, order);
			}

			if (order == Order.Post)
				dfsList.Add(node);
		}
	}
}
