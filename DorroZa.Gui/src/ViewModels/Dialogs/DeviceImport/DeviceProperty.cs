/*
 * Device fields an import column can be assigned; Null is member zero, so it is the enum's default
 * value.
 */
namespace DorroZa.Gui.ViewModels.Dialogs.DeviceImport
{
    public enum DeviceProperty
    {
        Null,
        IpAddress,
        Netmask,
        MacAddress,
        Hostname,
        Location,
        Family,
        Model,
    }
}
