/*
 * Vertex control the factory creates for unknown device nodes. It only forwards its constructor
 * arguments.
 */
namespace DorroZa.Gui.View.PhysicalNetwork
{
	public class UnknownDeviceVertexControl : DeviceVertexControl
	{
		public UnknownDeviceVertexControl(object vertexData, bool tracePositionChange = true, bool bindToDataObject = true) : base(vertexData, tracePositionChange, bindToDataObject) { }
	}
}
