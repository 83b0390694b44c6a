/*
 * Abstract GraphX vertex base for network nodes. Its constructors forward to VertexControl, and
 * the parameterless one passes null data.
 */
using GraphX.Controls;

namespace DorroZa.Gui.View.PhysicalNetwork
{
	public abstract class NodeVertexControl : VertexControl
	{
		protected NodeVertexControl() : base(null) { }

		protected NodeVertexControl(object vertexData, bool tracePositionChange = true, bool bindToDataObject = true) : base(vertexData, tracePositionChange, bindToDataObject) { }
	}
}
