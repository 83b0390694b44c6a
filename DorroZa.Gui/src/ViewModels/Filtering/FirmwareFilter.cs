/*
 * Offers one filter choice for each distinct firmware version reported by device nodes. Filter
 * skips devices without a version, orders the versions by the ordering of DorroZa.Common.Version
 * and removes duplicates. It then pairs each version with a predicate from MakeFilter.
 * FirmwareFilterInstance and BackupFirmwareFilterInstance each hold a non-null Version and count
 * two choices as equal when their versions are Equal.
 */
using GalaSoft.MvvmLight.Messaging;
using DorroZa.ApplicationServices;
using DorroZa.ApplicationServices.Filtering;
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;
using System;
using System.Collections.Generic;
using System.Linq;
using Version = DorroZa.Common.Version;


namespace DorroZa.Gui.ViewModels.Filtering
{
    public class FirmwareFilter
        : FilterBase<FirmwareFilterInstance>
    {
        public FirmwareFilter(
            IGlobalState globalState,
            INetwork network,
            IMessenger messenger
        )
            : base(globalState, network, messenger) { }

        protected override IEnumerable<FirmwareFilterInstance> Filter(IEnumerable<INetworkNode> nodes)
        {
            return nodes.OfType<IDeviceNode>()
                .Where(node => node.FirmwareVersion != null)
                .Select(node => node.FirmwareVersion)
                .OrderBy(firmwware => firmwware)
                .Distinct()
                .Select(firmware => new FirmwareFilterInstance(firmware, MakeFilter(firmware)));
        }

        private IFilterExpression MakeFilter(Version firmware)
        {
            return new FilterExpression(
                node => (node as IDeviceNode)?.FirmwareVersion == firmware
            );
        }
    }


    public class FirmwareFilterInstance
        : Base
    {
        public FirmwareFilterInstance(
            Version firmware,
            IFilterExpression filterExpression
        )
            : base(filterExpression)
        {
            if (firmware == null)
                throw new ArgumentNullException("firmware");

            if (filterExpression == null)
                throw new ArgumentNullException("filterExpression");

            Firmware = firmware;
        }

        public Version Firmware { get; }

        public override bool Equals(Base obj)
        {
            if (this == obj)
                return true;

            if (obj == null)
                return false;

            if (obj.GetType() != GetType())
                return false;

            // The GetType check makes the cast succeed. Firmware is non-null by construction, so
            // calling Equals on it cannot fail on null.
            return Firmware.Equals(((FirmwareFilterInstance)obj).Firmware);
        }
    }


    /// <summary>
    /// Has the same shape as FirmwareFilterInstance but is keyed on a backup firmware version. Its
    /// equality also depends only on that version.
    /// </summary>
    public class BackupFirmwareFilterInstance
        : Base
    {
        public BackupFirmwareFilterInstance(
            Version backupFirmware,
            IFilterExpression filterExpression
        )
            : base(filterExpression)
        {
            // The backup version is required, since equality calls Equals on it.
            if (backupFirmware == null)
                throw new ArgumentNullException("backupFirmware");

            if (filterExpression == null)
                throw new ArgumentNullException("filterExpression");

            BackupFirmware = backupFirmware;
        }

        public Version BackupFirmware { get; }

        public override bool Equals(Base obj)
        {
            if (this == obj)
                return true;

            if (obj == null)
                return false;

            if (obj.GetType() != GetType())
                return false;

            return BackupFirmware.Equals(((BackupFirmwareFilterInstance)obj).BackupFirmware);
        }
    }
}
