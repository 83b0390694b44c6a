/*
 * Declares creating a shortcut file that runs a source program with arguments and carries a
 * description.
 */
namespace DorroZa.ApplicationServices.Shortcut
{
    public interface IService
    {
        void CreateShortcut(string sourceProgram, string arguments, string description, string targetLinkFile );
    }
}
