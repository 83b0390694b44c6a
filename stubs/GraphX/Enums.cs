// Stands in for GraphX's GraphX.PCL.Common.Enums (GraphX is not served on NuGet): the choices the views
// and view models pass to the graph area and the logic core.
namespace GraphX.PCL.Common.Enums
{
    /// <summary>Layout run by GXLogicCore; each hands on to the GraphShape algorithm of that name.</summary>
    public enum LayoutAlgorithmTypeEnum
    {
        KK,
        FR,
        BoundedFR,
        LinLog,
        ISOM,
        EfficientSugiyama,
        CompoundFDP,
        Circular,
        Tree
    }

    public enum OverlapRemovalAlgorithmTypeEnum
    {
        FSA,
        None
    }

    public enum EdgeRoutingAlgorithmTypeEnum
    {
        None
    }

    /// <summary>Which edges of a vertex an operation takes: incoming, outgoing or both.</summary>
    public enum EdgesType
    {
        In,
        Out,
        All
    }

    public enum GraphControlType
    {
        Vertex,
        Edge,
        VertexAndEdge
    }

    public enum ProcessingOptionEnum
    {
        Default
    }
}
