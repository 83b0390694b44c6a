/*
 * Describes a dialog view's title, whether it can be resized, and its starting width and height.
 */
namespace DorroZa.Gui.View.Dialogs
{
    public interface IDialogView
    {
        string Title { get; }
        bool Resizable { get; }
        double InitialWidth { get; }
        double InitialHeight { get; }
    }
}
