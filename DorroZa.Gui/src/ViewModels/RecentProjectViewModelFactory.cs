/*
 * Creates RecentProjectViewModel instances behind the factory interface; null arguments make the
 * constructor throw.
 */
namespace DorroZa.Gui.ViewModels
{
    public class RecentProjectViewModelFactory : IRecentProjectViewModelFactory
    {
        public IRecentProjectViewModel Create(string fullPath, string screenRepresentation)
        {
            return new RecentProjectViewModel(fullPath, screenRepresentation);
        }
    }
}
