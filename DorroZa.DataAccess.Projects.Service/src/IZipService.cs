/*
 * Packs a directory into a password-protected archive and extracts such an archive into a
 * directory.
 */
namespace DorroZa.DataAccess.Projects.Service
{
    public interface IZipService
    {
        void ArchiveDirectory(string directory, string archiveName, string password);
        void ExtractArchive(string archiveName, string directory, string password);
    }
}
