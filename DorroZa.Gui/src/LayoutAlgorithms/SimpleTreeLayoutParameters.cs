namespace DorroZa.Gui.LayoutAlgorithms
{
    /// <summary>
    /// Gaps, direction and spanning tree choice of the tree layout, as GraphShape's tree layout
    /// takes them.
    /// </summary>
    public class SimpleTreeLayoutParameters : GraphShape.Algorithms.Layout.SimpleTreeLayoutParameters
    {
    }
}
