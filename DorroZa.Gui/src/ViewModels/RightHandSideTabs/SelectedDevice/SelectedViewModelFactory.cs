/*
 * Creates the detail panel for one selected known device node. The factory receives once every
 * service the panel needs, keeps them in fields, and passes the same instances into each
 * SelectedViewModel it builds. All panels from one factory therefore share these services,
 * including one device-attachments view model and one communication-details view model. Each call
 * to Create returns a new object, and the factory keeps no reference to it, so its lifetime is up
 * to the caller.
 */
using log4net;
using DorroZa.ApplicationServices;
using DorroZa.Commands;
using DorroZa.Common;
using DorroZa.Models.Extensions;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services.Backup;
using VendorBranding;
using DorroZa.Gui.ViewModels.RightHandSideTabs.SelectedDevice.CommunicationDetails;
using DorroZa.Gui.ViewModels.RightHandSideTabs.SelectedDevice.DeviceAttachments;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.SelectedDevice
{
    /// <summary>
    /// Its only state is the injected dependencies, which are never reassigned after construction,
    /// so one factory can serve any number of Create calls.
    /// </summary>
    public class SelectedViewModelFactory : ISelectedViewModelFactory
    {
        private readonly ISelectionService m_selectionService;
        private readonly IDialogService m_dialogService;
        private readonly IService m_backupService;
        private readonly ILog m_log;
        private readonly ITempFileSystemService m_tempFileSystemService;
        private readonly IFileSystemService m_fileSystemService;
        private readonly IBackupCommandFactory m_backupCommandFactory;
        private readonly IRestoreCommandFactory m_restoreCommandFactory;
        private readonly IUpdateDetailsCommandFactory m_updateDetailsCommandFactory;
        private readonly IDeleteConfigurationCommandFactory m_deleteConfigurationCommandFactory;
        private readonly IEditCommandFactory m_editCommandFactory;
        private readonly IGetRunningConfigurationCommandFactory m_getRunningConfigurationCommandFactory;
        /// <summary>
        /// These two view models are single instances shared by every panel this factory creates,
        /// not one per device.
        /// </summary>
        private readonly DeviceAttachments.IViewModel m_deviceAttachmentsViewModel;
        private readonly CommunicationDetails.IViewModel m_communicationDetailsViewModel;
        private readonly IVendor m_vendor;
        private readonly IDiffer m_differ;
        private readonly IUIThreadSynchronizer m_uiThreadSynchronizer;
        private readonly IGuiActionExecutor m_guiActionExecutor;
        private readonly ICommandRunnerService m_commandRunnerService;
        private readonly IDeviceReferenceFactory m_deviceReferenceFactory;
        private readonly IDeviceDescriptionFactory m_deviceDescriptionFactory;

        /// <summary>
        /// Stores each argument exactly as given, without null checks, so a null argument surfaces
        /// only when Create passes it on to SelectedViewModel.
        /// </summary>
        public SelectedViewModelFactory(ISelectionService selectionService, IDialogService dialogService, IService backupService, 
            ILog log, ITempFileSystemService tempFileSystemService, IFileSystemService fileSystemService,
            IBackupCommandFactory backupCommandFactory, IRestoreCommandFactory restoreCommandFactory,
            IUpdateDetailsCommandFactory updateDetailsCommandFactory,
            IDeleteConfigurationCommandFactory deleteConfigurationCommandFactory,
            IEditCommandFactory editCommandFactory, 
            IGetRunningConfigurationCommandFactory getRunningConfigurationCommandFactory,
            DeviceAttachments.IViewModel deviceAttachmentsViewModel, CommunicationDetails.IViewModel communicationDetailsViewModel, 
            IVendor vendor, IDiffer differ, IUIThreadSynchronizer uiThreadSynchronizer, IGuiActionExecutor guiActionExecutor,
            ICommandRunnerService commandRunnerService, IDeviceReferenceFactory deviceReferenceFactory, IDeviceDescriptionFactory deviceDescriptionFactory)
        {
            m_selectionService = selectionService;
            m_dialogService = dialogService;
            m_backupService = backupService;
            m_log = log;
            m_tempFileSystemService = tempFileSystemService;
            m_fileSystemService = fileSystemService;
            m_backupCommandFactory = backupCommandFactory;
            m_restoreCommandFactory = restoreCommandFactory;
            m_updateDetailsCommandFactory = updateDetailsCommandFactory;
            m_deleteConfigurationCommandFactory = deleteConfigurationCommandFactory;
            m_editCommandFactory = editCommandFactory;
            m_getRunningConfigurationCommandFactory = getRunningConfigurationCommandFactory;
            m_deviceAttachmentsViewModel = deviceAttachmentsViewModel;
            m_communicationDetailsViewModel = communicationDetailsViewModel;
            m_vendor = vendor;
            m_differ = differ;
            m_uiThreadSynchronizer = uiThreadSynchronizer;
            m_guiActionExecutor = guiActionExecutor;
            m_commandRunnerService = commandRunnerService;
            m_deviceReferenceFactory = deviceReferenceFactory;
            m_deviceDescriptionFactory = deviceDescriptionFactory;
        }

        /// <summary>
        /// Builds a new panel for node from the stored dependencies. The argument list must stay in
        /// the same order as the SelectedViewModel constructor's parameters.
        /// </summary>
        public ISelectedViewModel Create(IKnownDeviceNode node)
        {
            return new SelectedViewModel(node, m_selectionService, m_dialogService, m_backupService, m_log,
                m_tempFileSystemService, m_fileSystemService, m_backupCommandFactory,
                m_restoreCommandFactory, m_updateDetailsCommandFactory,
                m_deleteConfigurationCommandFactory,
                m_editCommandFactory, m_getRunningConfigurationCommandFactory,
                m_deviceAttachmentsViewModel, m_communicationDetailsViewModel,
                m_vendor, m_differ, m_uiThreadSynchronizer, m_guiActionExecutor, m_commandRunnerService,
                m_deviceReferenceFactory, m_deviceDescriptionFactory);
        }
    }
}
