/*
 * Builds the GraphX controls that draw the physical network. Each one is a subclass picked by the
 * interface its edge or vertex data implements, and the plain GraphX control is used when no
 * interface matches. Edges get z-index 0 and vertices get z-index 1, so inside a panel the nodes
 * are drawn above the lines that join them.
 */
using System.Windows;
using System.Windows.Controls;
using GraphX;
using GraphX.Controls;
using GraphX.Controls.Models;
using DorroZa.Gui.ViewModels.PhysicalNetwork;

namespace DorroZa.Gui.View.PhysicalNetwork
{
	public class GraphControlFactory : IGraphControlFactory
	{
		public EdgeControl CreateEdgeControl(VertexControl source, VertexControl target, object edge, bool showLabels = false, bool showArrows = true, Visibility visibility = Visibility.Visible)
		{
			EdgeControl edgeControl;
			// The interface checks run from first to last, so data that implements more than one
			// connection interface gets the first match. The node checks below work the same way.
			if (edge is IDorroZaConnectionViewModel) edgeControl = new DorroZaEdgeControl(source, target, edge, showLabels, showArrows);
			else if (edge is IAggregatePortConnectionViewModel) edgeControl = new AggregatePortEdgeControl(source, target, edge, showLabels, showArrows);
			else edgeControl = new EdgeControl(source, target, edge, showLabels, showArrows);

			edgeControl.Visibility = visibility;
			return SetZIndex(index: 0, control: edgeControl);
		}

		public VertexControl CreateVertexControl(object vertexData)
		{
			VertexControl control;

			if (vertexData is IDorroZaNodeViewModel) control = new DorroZaVertexControl(vertexData);
            else if (vertexData is IUnknownDeviceNodeViewModel) control = new UnknownDeviceVertexControl(vertexData);
            else if (vertexData is IVendorDeviceNodeViewModel) control = new VendorDeviceVertexControl(vertexData);
            else if (vertexData is IOemDeviceNodeViewModel) control = new OemDeviceVertexControl(vertexData);
            else control = new VertexControl(vertexData);


			return SetZIndex(index: 1, control: control);
		}

		private TControl SetZIndex<TControl>(int index, TControl control) where TControl : UIElement
		{
			// Returns the same control with the type it was passed as, so callers can set the
			// z-index and return in one expression.
			Panel.SetZIndex(element: control, value: index);
			return control;
		}

		public GraphAreaBase FactoryRootArea { get; set; }
	}
}
