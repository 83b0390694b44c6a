/*
 * Builds a recent project entry from a full path and its display text.
 */
namespace DorroZa.Gui.ViewModels
{
    public interface IRecentProjectViewModelFactory
    {
        IRecentProjectViewModel Create(string fullPath, string screenRepresentation);
    }
}
