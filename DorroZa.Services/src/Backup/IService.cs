/*
 * Declares the operations on configuration backups that are kept per device: listing, taking,
 * restoring, deleting, editing, exporting, importing, copying to another device and comparing
 * them. Each backup is passed around as a ConfigurationInfo that names its file and label. Restore
 * and Replace report their outcome as a ResultCodes value.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using DorroZa.Common;

namespace DorroZa.Services.Backup
{
    public interface IService
    {
        IEnumerable<ConfigurationInfo> Enumerate(IDeviceReference deviceReference);
        Task<ConfigurationInfo> Backup(IDeviceReference deviceReference, CancellationToken cancellationToken);
        ResultCodes Restore(IDeviceReference deviceReference, ConfigurationInfo config);
        void Delete(ConfigurationInfo config);
        void DeleteAll(IDeviceReference deviceReference);
        void Edit(ConfigurationInfo config);
        void Export(ConfigurationInfo config, string path);
        void Import(IDeviceReference deviceReference, string path);
        void Copy(IDeviceReference targetDeviceReference, ConfigurationInfo selectedConfiguration);
        ResultCodes Replace(IDeviceReference targetDeviceReference, ConfigurationInfo configFile);
        bool AreDifferent(IDeviceReference deviceReference, ConfigurationInfo config1, ConfigurationInfo config2);
        byte[] GetBackupFileContents(IDeviceReference deviceReference, ConfigurationInfo config);
    }
}
