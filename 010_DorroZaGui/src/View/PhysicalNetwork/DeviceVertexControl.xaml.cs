namespace DorroZa.Gui.View.PhysicalNetwork
{
    /// <summary>
    /// Adds nothing to NodeVertexControl; the constructor forwards every argument unchanged.
    /// </summary>
    public abstract class DeviceVertexControl : NodeVertexControl
    {
        protected DeviceVertexControl(object vertexData, bool tracePositionChange = true, bool bindToDataObject = true)
            : base(vertexData, tracePositionChange, bindToDataObject)
        {
        }
    }
}
