// Stands in for GraphX's GraphX.PCL.Common.Interfaces (GraphX is not served on NuGet): the vertex and edge
// contracts the view models implement, the logic core the graph area lays out with, and the contract of a
// layout the application supplies itself.
using System.Collections.Generic;
using System.Threading;
using GraphShape.Algorithms.Layout;
using GraphShape.Algorithms.OverlapRemoval;
using GraphX.Measure;
using GraphX.PCL.Common.Enums;
using GraphX.PCL.Logic.Models;
using QuikGraph;

namespace GraphX.PCL.Common.Interfaces
{
    public interface IIdentifiableGraphDataObject
    {
        long ID { get; set; }
    }

    public interface IGraphXVertex : IIdentifiableGraphDataObject
    {
        double Angle { get; set; }
        int GroupId { get; set; }
        ProcessingOptionEnum SkipProcessing { get; set; }
        bool Equals(IGraphXVertex other);
    }

    public interface IGraphXEdge<TVertex> : IEdge<TVertex>, IIdentifiableGraphDataObject
    {
        new TVertex Source { get; set; }
        new TVertex Target { get; set; }
        double Weight { get; set; }
        Point[] RoutingPoints { get; set; }
        bool IsSelfLoop { get; }
        int? SourceConnectionPointId { get; }
        int? TargetConnectionPointId { get; }
        bool ReversePath { get; set; }
        ProcessingOptionEnum SkipProcessing { get; set; }
    }

    /// <summary>
    /// A layout computed outside the logic core. After Compute, VertexPositions holds the centre of each
    /// vertex, as GraphShape's algorithms give it.
    /// </summary>
    public interface IExternalLayout<TVertex, TEdge>
    {
        IDictionary<TVertex, Point> VertexPositions { get; }
        void Compute(CancellationToken cancellationToken);
    }

    public interface IGXLogicCore<TVertex, TEdge, TGraph>
        where TVertex : class, IGraphXVertex
        where TEdge : class, IGraphXEdge<TVertex>
        where TGraph : class, IMutableBidirectionalGraph<TVertex, TEdge>
    {
        TGraph Graph { get; set; }
        AlgorithmFactory AlgorithmFactory { get; }
        LayoutAlgorithmTypeEnum DefaultLayoutAlgorithm { get; set; }
        ILayoutParameters DefaultLayoutAlgorithmParams { get; set; }
        OverlapRemovalAlgorithmTypeEnum DefaultOverlapRemovalAlgorithm { get; set; }
        IOverlapRemovalParameters DefaultOverlapRemovalAlgorithmParams { get; set; }
        EdgeRoutingAlgorithmTypeEnum DefaultEdgeRoutingAlgorithm { get; set; }
        bool AsyncAlgorithmCompute { get; set; }
        IExternalLayout<TVertex, TEdge> ExternalLayoutAlgorithm { get; set; }

        /// <summary>
        /// Lays out Graph and returns the top-left corner of each vertex, given the sizes of the
        /// vertices' controls.
        /// </summary>
        IDictionary<TVertex, Point> Compute(IDictionary<TVertex, Size> vertexSizes);
    }
}
