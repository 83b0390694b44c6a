/*
 * Checks that the firmware database lists the image files of its configured folder, with the
 * version read from each file name, and reports them through its completion event. The test writes
 * five files into a temporary folder and points the settings at that folder. It then starts the
 * asynchronous listing and blocks until the event fires or ten seconds pass.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using DorroZa.Common;
using DorroZa.Services;
using GalaSoft.MvvmLight.Messaging;
using Xunit;

namespace DorroZa.Tests.Services
{
    public class FirmwareDatabaseTests : IDisposable
    {
        private readonly TempFolder m_folder = new TempFolder();

        public void Dispose() => m_folder.Dispose();

        [Fact]
        public void Firmware_files_of_the_folder_are_listed_with_their_versions()
        {
            var firmwareFolder = Path.Combine(m_folder.Path, "firmware");
            Directory.CreateDirectory(firmwareFolder);
            // The names cover several forms: mixed case, a version packed into digits, an extra
            // platform segment, a non-image extension and a name with no version.
            foreach (var name in new[] { "TaldeVik-5.2.1.pkg", "ib4321-rc1.img", "taldevik-mpc85xx-4.33.0.bin", "notes.txt", "other.pkg" })
                File.WriteAllText(Path.Combine(firmwareFolder, name), "x");
            var settings = m_folder.Settings();
            settings.FirmwareFolderPath = firmwareFolder;
            var database = new FirmwareDatabase(new FileSystemService(), settings, new Messenger());
            GetImageListCompletedEventArgs result = null;
            using (var completed = new ManualResetEventSlim())
            {
                // The handler is attached before the call, so a listing that completes at once is
                // not missed.
                database.GetImageListCompleted += (s, e) => { result = e; completed.Set(); };
                database.GetImageListAsync("state");
                Assert.True(completed.Wait(TimeSpan.FromSeconds(10)));
            }

            var versions = result.Images.ToDictionary(f => f.Name, f => f.Version?.ToString());
            Assert.Equal(4, versions.Count);
            Assert.Equal("5.2.1", versions["TaldeVik-5.2.1.pkg"]);
            // The digits 4321 are expected to read as 4.32.1, and the rc1 suffix is kept.
            Assert.Equal("4.32.1-rc1", versions["ib4321-rc1.img"]);
            Assert.Equal("4.33.0", versions["taldevik-mpc85xx-4.33.0.bin"]);
            // notes.txt is not among the four entries, while other.pkg is listed with no version.
            Assert.Null(versions["other.pkg"]);
            Assert.Equal("state", result.UserState);
        }
    }
}
