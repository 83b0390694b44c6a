/*
 * Builds one filter choice per distinct backup firmware version found on vendor device nodes. Each
 * choice carries an expression that matches only nodes with that exact backup version.
 */
using System.Collections.Generic;
using System.Linq;
using DorroZa.ApplicationServices;
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;
using GalaSoft.MvvmLight.Messaging;
using DorroZa.ApplicationServices.Filtering;

namespace DorroZa.Gui.ViewModels.Filtering
{
    // Note: Backup firwmare should only be compared against vendor devices..
    public class BackupFirmwareFilter : FilterBase<BackupFirmwareFilterInstance>
    {
        public BackupFirmwareFilter(IGlobalState globalState, INetwork network, IMessenger messenger)
            : base(globalState, network, messenger)
        {
        }

        protected override IEnumerable<BackupFirmwareFilterInstance> Filter(IEnumerable<INetworkNode> nodes)
        {
            // Nodes that are not vendor devices, and nodes with no backup version, are dropped.
            // Distinct keeps the first occurrence in the already sorted sequence, so each version
            // appears once, in ascending order.
            return nodes.OfType<IVendorDeviceNode>()
                .Where(node => node.FirmwareBackupVersion != null)
                .Select(node => node.FirmwareBackupVersion)
                .OrderBy(backupFirmware => backupFirmware)
                .Distinct()
                .Select(backupFirmware => new BackupFirmwareFilterInstance(backupFirmware, MakeFilter(backupFirmware)));
        }

        private IFilterExpression MakeFilter(Version backupFirmware)
        {
            // A node that is not a vendor device yields null here, and Filter never builds a
            // choice for a null version.
            return new FilterExpression(node => (node as IVendorDeviceNode)?.FirmwareBackupVersion == backupFirmware);
        }
    }
}
