/*
 * Vertex control for layer nodes; it only narrows the vertex data to ILayerNodeViewModel and
 * passes every option to NodeVertexControl.
 */
using DorroZa.Gui.ViewModels.LogicalNetwork;

namespace DorroZa.Gui.View.LogicalNetwork
{
    public class LayerNodeVertexControl : NodeVertexControl
    {
        public LayerNodeVertexControl(
            ILayerNodeViewModel vertexData,
            bool tracePositionChange = true,
            bool bindToDataObject = true) :
                base(vertexData, tracePositionChange, bindToDataObject)
        {
        }
    }
}
