namespace DorroZa.Gui.ViewModels.PhysicalNetwork
{
    /// <summary>
    /// A device that was not recognised; its icon can be replaced by clipart.
    /// </summary>
    public interface IUnknownDeviceNodeViewModel : IDeviceNodeViewModel
    {
    }
}
