/*
 * Holds a recent project's full path and the text shown for it.
 */
namespace DorroZa.Gui.ViewModels
{
    public interface IRecentProjectViewModel
    {
        string FullPath { get; }

        string ScreenRepresentation { get; }
    }
}
