using DorroZa.Gui.ViewModels.LogicalNetwork;

namespace DorroZa.Gui.View.LogicalNetwork
{
    /// <summary>
    /// Narrows NodeVertexControl to device node view models; all behaviour is inherited.
    /// </summary>
    public class DeviceNodeVertexControl : NodeVertexControl
    {
        public DeviceNodeVertexControl(IDeviceNodeViewModel vertexData, bool tracePositionChange = true, bool bindToDataObject = true)
            : base(vertexData, tracePositionChange, bindToDataObject)
        {
        }
    }
}
