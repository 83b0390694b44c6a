/*
 * Tests the backup service against a temporary folder. The fake configuration service returns
 * whatever text was last put in Next. The stepping clock advances one minute on each reading, so
 * every backup gets its own file. The tests cover listing order, content comparison, reading back,
 * deletion and an empty listing, with real file access and no external processes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DorroZa.Common;
using DorroZa.Services;
using DorroZa.Vendor;
using log4net;
using Xunit;
using Version = DorroZa.Common.Version;

namespace DorroZa.Tests.Services
{
    public class BackupServiceTests : IDisposable
    {
        private readonly TempFolder m_folder = new TempFolder();
        private readonly RunningConfigurations m_device = new RunningConfigurations();
        private readonly DorroZa.Services.Backup.Service m_service;
        private readonly DeviceReference m_reference;

        public BackupServiceTests()
        {
            m_service = new DorroZa.Services.Backup.Service(m_folder.Settings(), new FileSystemService(), new Branding(),
                new NoProcesses(), LogManager.GetLogger(typeof(BackupServiceTests)), new SteppingClock(), m_device);
            // BackupDirectory lies inside the temporary folder, so disposing the folder removes
            // the backups. The chassis id is what appears in each file's header.
            m_reference = new DeviceReference
            {
                Model = "V-212",
                FirmwareVersion = Version.Parse("4.16.0"),
                ChassisId = LldpChassisId.MacAddress("00:07:7c:00:00:01"),
                BackupDirectory = Path.Combine(m_folder.Path, "backups", "sw1")
            };
        }

        public void Dispose() => m_folder.Dispose();

        /// <summary>
        /// Sets the text the fake device will return, then blocks on the backup task through
        /// Result.
        /// </summary>
        private ConfigurationInfo Backup(string config)
        {
            m_device.Next = config;
            return m_service.Backup(m_reference, CancellationToken.None).Result;
        }

        [Fact]
        public void Backups_are_listed_newest_first_and_compare_by_content_without_stamps()
        {
            // first and same hold the same lines in a different order, while changed alters the
            // hostname.
            var first = Backup("hostname sw1\nusername admin");
            var same = Backup("username admin\nhostname sw1");
            var changed = Backup("hostname sw2\nusername admin");

            // Enumerate lists newest first, and the clock made each backup one minute later than
            // the previous one.
            Assert.Equal(new[] { changed.File, same.File, first.File }, m_service.Enumerate(m_reference).Select(c => c.File));
            // The reference gives the MAC in lower case and the header writes it in upper case, so
            // the check ignores case.
            Assert.Contains("#>>>MAC: 00:07:7C:00:00:01", File.ReadAllText(first.File), StringComparison.OrdinalIgnoreCase);
            // Reordered lines count as equal, while a changed hostname does not. The stamps
            // written with each file never make two backups differ.
            Assert.False(m_service.AreDifferent(m_reference, first, same));
            Assert.True(m_service.AreDifferent(m_reference, first, changed));
            // Contents come back without the header and with CRLF line endings, so the "\n" in the
            // input reads back as "\r\n". Trailing line breaks are trimmed before comparing.
            Assert.Equal("hostname sw1\r\nusername admin", Encoding.UTF8.GetString(m_service.GetBackupFileContents(m_reference, first)).TrimEnd('\r', '\n'));

            // Deleting the middle backup leaves the other two in their order.
            m_service.Delete(same);

            Assert.Equal(new[] { changed.File, first.File }, m_service.Enumerate(m_reference).Select(c => c.File));
        }

        [Fact]
        public void Device_without_backups_lists_nothing()
        {
            // Before any backup exists, Enumerate returns nothing rather than failing.
            Assert.Empty(m_service.Enumerate(m_reference));
        }

        private sealed class RunningConfigurations : DorroZa.Services.Config.IService
        {
            public string Next { get; set; }

            public Task<byte[]> GetRunningConfigurationAsync(IDeviceReference deviceReference, CancellationToken cancellationToken) =>
                Task.FromResult(Encoding.UTF8.GetBytes(Next));

            /// <summary>
            /// Writing a configuration does nothing and completes at once.
            /// </summary>
            public Task SetRunningConfigurationAsync(IDeviceReference deviceReference, byte[] configurationFileContents, CancellationToken canncellationToken) =>
                Task.FromResult(0);
        }

        /// <summary>
        /// Each reading is one minute later, so every backup gets its own file name.
        /// </summary>
        private sealed class SteppingClock : ITimeProvider
        {
            private DateTime m_utc = new DateTime(2024, 5, 1, 10, 0, 0, DateTimeKind.Utc);
            public DateTime Now => UtcNow.ToLocalTime();
            /// <summary>
            /// Each read advances the stored time before returning it, so reading Now moves the
            /// clock forward as well.
            /// </summary>
            public DateTime UtcNow => m_utc = m_utc.AddMinutes(1);
        }

        private sealed class NoProcesses : IProcessStarter
        {
            /// <summary>
            /// Any attempt by the service to start a process throws and fails the test.
            /// </summary>
            public IProcess Start(string command, string arguments, bool redirectStandardInput = false, bool redirectStandardOutput = false,
                bool redirectStandardError = false, string workingDirectory = null, bool? useShellExecute = null) =>
                throw new InvalidOperationException("No process is started in this test.");
        }
    }
}
