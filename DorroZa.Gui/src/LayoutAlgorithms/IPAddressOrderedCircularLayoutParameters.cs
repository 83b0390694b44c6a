namespace DorroZa.Gui.LayoutAlgorithms
{
    /// <summary>
    /// The circle is sized from the vertices, as in GraphShape's circular layout.
    /// </summary>
    public class IPAddressOrderedCircularLayoutParameters : GraphShape.Algorithms.Layout.CircularLayoutParameters
    {
    }
}
