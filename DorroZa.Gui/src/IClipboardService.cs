/*
 * Abstraction for putting plain text on the clipboard.
 */
namespace DorroZa.Gui
{
    public interface IClipboardService
    {
        void SetText(string text);
    }
}
