/*
 * Packs a directory into a zip file at the path the caller gives.
 */
namespace DorroZa.Gui.CrashDump
{
    public interface IZipService
    {
        void ZipDirectory(string directory, string zipFile);
    }
}
