/*
 * Builds the WPF controls a GraphX graph area draws for the logical network. Edges become
 * ConnectionEdgeControl, and each vertex gets a control chosen by which view-model interface its
 * data implements. Every control this factory creates gets a Canvas z-index: 0 for edges and 1 for
 * vertices, so vertices are drawn above the edges that meet them.
 */
using System.Windows;
using System.Windows.Controls;
using GraphX;
using GraphX.Controls;
using GraphX.Controls.Models;
using DorroZa.Gui.ViewModels.LogicalNetwork;

namespace DorroZa.Gui.View.LogicalNetwork
{
    public class GraphControlFactory : IGraphControlFactory
    {
        public EdgeControl CreateEdgeControl(
            VertexControl source,
            VertexControl target,
            object edge,
            bool showLabels = false,
            bool showArrows = true,
            System.Windows.Visibility visibility =
                System.Windows.Visibility.Visible)
        {
            return SetZIndex(
                0,
                new ConnectionEdgeControl(source, target, edge, showLabels, showArrows)
                    {
                        Visibility = visibility
                    });
        }

        public VertexControl CreateVertexControl(object vertexData)
        {
            VertexControl control;

            // Device view models are checked before layer view models, so data implementing both
            // gets a DeviceNodeVertexControl; any other data gets a plain VertexControl.
            if (vertexData is IDeviceNodeViewModel)
            {
                control = new DeviceNodeVertexControl((IDeviceNodeViewModel) vertexData);
            }
            else if (vertexData is ILayerNodeViewModel)
            {
                control = new LayerNodeVertexControl((ILayerNodeViewModel) vertexData);
            }
            else
            {
                control = new VertexControl(vertexData);
            }

            return SetZIndex(1, control);
        }

        /// <summary>
        /// Returns the control it was given, so creating a control and layering it fit in one
        /// expression.
        /// </summary>
        private TControl SetZIndex<TControl>(
            int index,
            TControl control) where TControl : UIElement
        {
            Canvas.SetZIndex(control, index);
            return control;
        }

        public GraphAreaBase FactoryRootArea { get; set; }
    }
}
