/*
 * Abstract base for node vertex controls that requires INodeViewModel vertex data and passes every
 * option straight to GraphX's VertexControl.
 */
using DorroZa.Gui.ViewModels.LogicalNetwork;
using GraphX.Controls;

namespace DorroZa.Gui.View.LogicalNetwork
{
    public abstract class NodeVertexControl : VertexControl
    {
        protected NodeVertexControl(
            INodeViewModel vertexData, bool tracePositionChange = true,
            bool bindToDataObject = true) :
                base(vertexData, tracePositionChange, bindToDataObject)
        {
        }
    }
}
