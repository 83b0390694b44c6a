/*
 * Vertex control for the physical network graph, a GraphX NodeVertexControl subclass whose look
 * comes from its XAML part.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using GraphX.Controls;


namespace DorroZa.Gui.View.PhysicalNetwork
{
    public partial class DorroZaVertexControl : NodeVertexControl
    {
        public DorroZaVertexControl(object vertexData, bool tracePositionChange = true, bool bindToDataObject = true)
            : base(vertexData, tracePositionChange, bindToDataObject)
        {
            // Loads the XAML part only after the base constructor has received the vertex data.
            InitializeComponent();
        }
    }
}
