/*
 * Abstract vertex control for known devices that adds nothing to DeviceVertexControl and forwards
 * constructor arguments unchanged.
 */
namespace DorroZa.Gui.View.PhysicalNetwork
{
    public abstract class KnownDeviceVertexControl : DeviceVertexControl
    {
        protected KnownDeviceVertexControl(object vertexData, bool tracePositionChange = true, bool bindToDataObject = true)
            : base(vertexData, tracePositionChange, bindToDataObject)
        {
        }
    }
}
