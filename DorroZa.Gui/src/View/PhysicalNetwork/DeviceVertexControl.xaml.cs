namespace DorroZa.Gui.View.PhysicalNetwork
{
    /// <summary>
    /// Gives every device node its look and the device context menu (DeviceVertexControl.xaml); the
    /// constructor forwards every argument unchanged.
    /// </summary>
    public abstract partial class DeviceVertexControl : NodeVertexControl
    {
        protected DeviceVertexControl(object vertexData, bool tracePositionChange = true, bool bindToDataObject = true)
            : base(vertexData, tracePositionChange, bindToDataObject)
        {
            InitializeComponent();
        }
    }
}
