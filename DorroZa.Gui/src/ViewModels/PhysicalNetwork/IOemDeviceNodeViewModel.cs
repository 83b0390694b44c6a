namespace DorroZa.Gui.ViewModels.PhysicalNetwork
{
    /// <summary>
    /// A known device of another maker (OEM).
    /// </summary>
    public interface IOemDeviceNodeViewModel : IKnownDeviceNodeViewModel
    {
    }
}
