/*
 * Packs a directory's contents into a new zip file with DotNetZip, disposing the archive
 * afterwards.
 */
using Ionic.Zip;

namespace DorroZa.Gui.CrashDump
{
  public class ZipService : IZipService
  {
    #region IZipService Members

    public void ZipDirectory(string directory, string zipFile)
    {
      using (ZipFile zip = new ZipFile())
      {
        zip.AddDirectory(directory);
        zip.Save(zipFile);
      }
    }

    #endregion
  }
}
