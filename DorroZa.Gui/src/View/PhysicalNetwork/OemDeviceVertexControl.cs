/*
 * Vertex control the factory creates for Oem device nodes. It only forwards its constructor
 * arguments.
 */
namespace DorroZa.Gui.View.PhysicalNetwork
{
    public class OemDeviceVertexControl : KnownDeviceVertexControl
    {
        public OemDeviceVertexControl(object vertexData, bool tracePositionChange = true, bool bindToDataObject = true) : base(vertexData, tracePositionChange, bindToDataObject) { }
    }
}
