/*
 * Builds device row view models, giving each one the same four services this factory received once
 * in its constructor; only the node differs from call to call. Null services are rejected here,
 * once, and a null node is rejected by the view model's own constructor.
 */
using System;
using DorroZa.ApplicationServices.Filtering;
using DorroZa.Common;
using DorroZa.Models.Extensions;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services.Backup;

namespace DorroZa.Gui.ViewModels.BottomTabs.DeviceList
{
    public class DeviceViewModelFactory : IDeviceViewModelFactory
    {
        private readonly IFilteringModeService m_filteringModeService;
        private readonly IService m_backupService;
        private readonly ICommandRunnerService m_commandRunnerService;
        private readonly IDeviceReferenceFactory m_deviceReferenceFactory;

        public DeviceViewModelFactory(IFilteringModeService filteringModeService, IService backupService, ICommandRunnerService commandRunnerService, IDeviceReferenceFactory deviceReferenceFactory)
        {
            if (null == filteringModeService) throw new ArgumentNullException("filteringModeService");
            if (null == backupService) throw new ArgumentNullException("backupService");
            if (null == commandRunnerService) throw new ArgumentNullException("commandRunnerService");
            if (null == deviceReferenceFactory) throw new ArgumentNullException("deviceReferenceFactory");

            m_filteringModeService = filteringModeService;
            m_backupService = backupService;
            m_commandRunnerService = commandRunnerService;
            m_deviceReferenceFactory = deviceReferenceFactory;
        }

        /// <summary>
        /// Each call returns a new view model that has already subscribed to the node and services.
        /// The caller owns it and should call Dispose when it drops the row.
        /// </summary>
        public IDeviceViewModel Create(IDeviceNode node)
        {
            return new DeviceViewModel(node, m_filteringModeService, m_backupService, m_commandRunnerService, m_deviceReferenceFactory);
        }
    }
}
