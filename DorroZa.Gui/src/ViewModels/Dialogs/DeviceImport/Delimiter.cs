/*
 * Pairs a CSV delimiter character with the label shown in the picker.
 */
namespace DorroZa.Gui.ViewModels.Dialogs.DeviceImport
{
    public class Delimiter
    {
        public string Value { get; set; }
        public string DisplayString { get; set; }
    }
}
