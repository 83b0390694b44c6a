/*
 * Vertex control the factory creates for vendor device nodes. It only forwards its constructor
 * arguments.
 */
namespace DorroZa.Gui.View.PhysicalNetwork
{
    public class VendorDeviceVertexControl : KnownDeviceVertexControl
    {
        public VendorDeviceVertexControl(object vertexData, bool tracePositionChange = true, bool bindToDataObject = true) : base(vertexData, tracePositionChange, bindToDataObject) { }
    }
}
