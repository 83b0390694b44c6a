/*
 * Checks that application settings persist and load back. One test sets many values on the
 * settings object shared through ProjectServices, then Reload builds a second AppSettings over the
 * same settings service and temp folder and compares what it reads. The other test writes
 * malformed settings XML where the service reads it and expects every value to fall back to its
 * default. Each test gets its own ProjectServices, so the temp folder and stored settings never
 * carry over between tests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using DorroZa.Common;
using DorroZa.DataAccess.Settings;
using Xunit;

namespace DorroZa.Tests.DataAccess
{
    public class AppSettingsServiceTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new class instance for each test, so each test starts from a fresh temp
        /// folder that Dispose deletes.
        /// </summary>
        private readonly ProjectServices m_services = new ProjectServices();

        public void Dispose() => m_services.Dispose();

        /// <summary>
        /// A fresh AppSettings sees only what the service persisted, not the shared instance's
        /// in-memory values.
        /// </summary>
        private AppSettings Reload() => new AppSettings(m_services.SettingsService, new TestEnvironment(m_services.Folder));

        [Fact]
        public void SavedSettingsLoadBack()
        {
            var settings = m_services.Settings;
            settings.FirmwareFolderPath = "/tftp";
            settings.SshClientType = SshClientType.Custom;
            settings.LastIcmpScanRangeStart = IPAddress.Parse("127.0.0.1");
            settings.LastIcmpScanRangeEnd = IPAddress.Parse("127.0.0.9");
            settings.ColumnSizes = new Dictionary<string, int[]> { { "DeviceList", new[] { 40, 120 } }, { "Traps", new int[0] } };
            settings.WindowSettings["About"] = new WindowSetting { Location = new System.Windows.Point(3, 4), Size = new System.Windows.Size(300, 200), IsMaximized = false };
            settings.DefaultProjectSettings = new ProjectSettings("community", false, new DateTime(2024, 5, 6, 7, 8, 0), TimeSpan.FromDays(3), true,
                new FirmwareUpgradeSettings(4, TimeSpan.FromMinutes(2)), true, 15, new AlarmMonitoringSettings { Enabled = true },
                true, new SyslogSettings { IsEnabled = true, LineRetainCount = 500 });
            settings.AddRecentProjects("/p/a.nprj");
            settings.AddRecentProjects("/p/b.nprj");
            // This is the first path again with different case; the expected list shows it
            // replaces that entry, keeps the newest casing and moves to the front, leaving two
            // entries with the newest first.
            settings.AddRecentProjects("/P/A.nprj");

            var loaded = Reload();

            Assert.Equal("/tftp", loaded.FirmwareFolderPath);
            Assert.Equal(SshClientType.Custom, loaded.SshClientType);
            Assert.Equal(IPAddress.Parse("127.0.0.9"), loaded.LastIcmpScanRangeEnd);
            Assert.Equal(new[] { 40, 120 }, loaded.ColumnSizes["DeviceList"]);
            // An empty array must come back as an empty entry, not as a missing key.
            Assert.Empty(loaded.ColumnSizes["Traps"]);
            Assert.Equal(new System.Windows.Size(300, 200), loaded.WindowSettings["About"].Size);
            Assert.Equal(new[] { "/P/A.nprj", "/p/b.nprj" }, loaded.RecentProjects);
            var project = loaded.DefaultProjectSettings;
            Assert.Equal("community", project.SnmpReadCommunity);
            Assert.False(project.AutoUpdateSNMP);
            Assert.Equal(new DateTime(2024, 5, 6, 7, 8, 0), project.BackupSchedule.StartTime);
            Assert.Equal(TimeSpan.FromDays(3), project.BackupSchedule.Periodicity);
            Assert.Equal(TimeSpan.FromMinutes(2), project.FirmwareUpgradeSettings.NetworkStabilizationTime);
            Assert.True(project.AlarmMonitoring.Enabled);
            Assert.Equal(500, project.SyslogSettings.LineRetainCount);
            // No command was set, so this element has to come from defaults supplied when the
            // settings are read.
            Assert.NotNull(loaded.UserDefinedCommands.Root.Element("command"));
        }

        [Fact]
        public void CorruptSettingsFileFallsBackToDefaults()
        {
            var file = Path.Combine(m_services.Folder, "DorroZa", "Current.settings");
            // The root element is never closed, so the document cannot be parsed at all.
            File.WriteAllText(file, "<CurrentSettings><ScheduledBackupInterval>x</ScheduledBackupInterval>");

            var loaded = Reload();

            Assert.Equal("public", loaded.DefaultProjectSettings.SnmpReadCommunity);
            Assert.Equal(SshClientType.Putty, loaded.SshClientType);
            Assert.Empty(loaded.ColumnSizes);
        }
    }
}
