using DorroZa.Gui.ViewModels.LogicalNetwork;

namespace DorroZa.Gui.View.LogicalNetwork
{
    /// <summary>
    /// Narrows NodeVertexControl to device node view models; its look is in
    /// DeviceNodeVertexControl.xaml and all behaviour is inherited.
    /// </summary>
    public partial class DeviceNodeVertexControl : NodeVertexControl
    {
        public DeviceNodeVertexControl(IDeviceNodeViewModel vertexData, bool tracePositionChange = true, bool bindToDataObject = true)
            : base(vertexData, tracePositionChange, bindToDataObject)
        {
            InitializeComponent();
        }
    }
}
