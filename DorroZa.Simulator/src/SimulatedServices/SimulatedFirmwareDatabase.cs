/*
 * Serves a fixed list of firmware files for the simulator and hands it back through the completion
 * event. GetImageListAsync raises GetImageListCompleted synchronously on the calling thread,
 * before it returns, and passes the caller's userState through unchanged. The list comes from an
 * iterator, so each time a subscriber enumerates it a fresh set of FirmwareFile objects is built.
 */
namespace DorroZa.Simulator.SimulatedServices
{
    using System.Collections.Generic;
    using DorroZa.Common;
    using DorroZa.Models;
    using DorroZa.Services;

    public class SimulatedFirmwareDatabase : IFirmwareDatabase
    {
        /// <summary>
        /// The entries mix package files with release and beta versions, one file with no version,
        /// and .img and .bin images, so callers meet each kind.
        /// </summary>
        private IEnumerable<FirmwareFile> EnumerateFirmwareFiles()
        {
            yield return new FirmwareFile("TaldeVik-4.13.0.pkg", @"C:\Folder\TaldeVik-4.13.0.pkg", new Version(4, 13, 0));
            yield return new FirmwareFile("TaldeVik-4.16.0-beta1.pkg", @"C:\Folder\TaldeVik-4.16.0-beta1.pkg", new Version(4, 16, 0, new[] { new VersionModifier(VersionModifier.TypeCode.Beta, 1) }));
            yield return new FirmwareFile("TaldeVik-4.16.0.pkg", @"C:\Folder\TaldeVik-4.16.0.pkg", new Version(4, 16, 0));
            yield return new FirmwareFile("TaldeVik-4.18.0.pkg", @"C:\Folder\TaldeVik-4.18.0.pkg", new Version(4, 18, 0));
            // A null version gives consumers a file whose version is not known.
            yield return new FirmwareFile("File.pkg", @"C:\Folder\File.pkg", null);
            // Fake firmware image files for ww/lw/fw/rw
            yield return new FirmwareFile("ww4170-beta1.img", @"C:\Folder\ww4170-beta1.img", new Version(4, 17, 0, new[] { new VersionModifier(VersionModifier.TypeCode.Beta, 1) }));
            yield return new FirmwareFile("lw4170-beta1.img", @"C:\Folder\lw4170-beta1.img", new Version(4, 17, 0, new[] { new VersionModifier(VersionModifier.TypeCode.Beta, 1) }));
            yield return new FirmwareFile("fw4170-beta1.img", @"C:\Folder\fw4170-beta1.img", new Version(4, 17, 0, new[] { new VersionModifier(VersionModifier.TypeCode.Beta, 1) }));
            yield return new FirmwareFile("rw4170-beta1.img", @"C:\Folder\rw4170-beta1.img", new Version(4, 17, 0, new[] { new VersionModifier(VersionModifier.TypeCode.Beta, 1) }));
            // Image with new naming convention for mpc models
            yield return new FirmwareFile("TaldeVik-mpc85xx-4.17.0-beta1.bin", @"C:\Folder\TaldeVik-mpc85xx-4.17.0-beta1.bin", new Version(4, 17, 0, new[] { new VersionModifier(VersionModifier.TypeCode.Beta, 1) }));
        }

        public void GetImageListAsync(object userState)
        {
            // Copying the delegate first means a subscriber that detaches between the check and
            // the call cannot cause a null invocation. With no subscribers, the list is simply
            // dropped.
            var handler = this.GetImageListCompleted;
            handler?.Invoke(this, new GetImageListCompletedEventArgs(this.EnumerateFirmwareFiles(), userState));
        }

        public event System.EventHandler<GetImageListCompletedEventArgs> GetImageListCompleted;
    }
}
