using System;
using log4net;
using DorroZa.Models.Extensions;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services.Backup;

namespace DorroZa.Gui.ViewModels.Dialogs.ConfigCopy
{
    /// <summary>
    /// Holds the backup service, log and reference factory shared by every copy dialog. Only the
    /// two device nodes change per call to Create.
    /// </summary>
    public class DialogViewModelFactory
        : IDialogViewModelFactory
    {
        private readonly IService m_backup;
        private readonly ILog m_log;
        private readonly IDeviceReferenceFactory m_deviceReferenceFactory;
        private readonly IDialogService m_dialogService;

        /// <summary>
        /// Initializes a new instance of the <see cref="DialogViewModelFactory"/> class.
        /// </summary>
        /// <param name="backup"></param>
        /// <param name="log"></param>
        /// <param name="deviceReferenceFactory"></param>
        /// <param name="dialogService"></param>
        public DialogViewModelFactory(IService backup, ILog log, IDeviceReferenceFactory deviceReferenceFactory, IDialogService dialogService)
        {
            if (backup == null)
                throw new ArgumentNullException("backup");
            if (log == null)
                throw new ArgumentNullException("log");
            if (deviceReferenceFactory == null)
                throw new ArgumentNullException("deviceReferenceFactory");
            if (dialogService == null)
                throw new ArgumentNullException("dialogService");

            m_backup = backup;
            m_log = log;
            m_deviceReferenceFactory = deviceReferenceFactory;
            m_dialogService = dialogService;
        }

        /// <summary>
        /// Creates a new IDialogViewModel instance.
        /// </summary>
        /// <param name="sourceNode">The source node.</param>
        /// <param name="targetNode">The target node.</param>
        /// <returns>A new IDialogViewModel instance.</returns>
        public IDialogViewModel Create(IVendorDeviceNode sourceNode, IVendorDeviceNode targetNode)
        {
            return new DialogViewModel(sourceNode, targetNode, m_backup, m_log, m_deviceReferenceFactory, m_dialogService);
        }
    }
}
