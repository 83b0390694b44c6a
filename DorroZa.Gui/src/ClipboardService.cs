using System.Windows;

namespace DorroZa.Gui
{
    /// <summary>
    /// Places text on the Windows clipboard; must be called on the UI (STA) thread.
    /// </summary>
    public class ClipboardService : IClipboardService
    {
        public void SetText(string text)
        {
            Clipboard.SetText(text ?? string.Empty);
        }
    }
}
