/*
 * Pairs a device property with the label shown in a column picker.
 */
namespace DorroZa.Gui.ViewModels.Dialogs.DeviceImport
{
    public class DevicePropertyViewModel
    {
        public string Label { get; set; }
        public DeviceProperty Property { get; set; }
    }
}
