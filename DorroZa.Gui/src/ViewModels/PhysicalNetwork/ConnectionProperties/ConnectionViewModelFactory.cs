/*
 * Holds the shared services a ConnectionViewModel needs and checks them for null once. Callers
 * then create a view model by passing only the aggregate connection and the orientation flag. Each
 * Create call returns a new ConnectionViewModel that shares these same service instances.
 */
using System;
using GalaSoft.MvvmLight.Messaging;
using DorroZa.ApplicationServices;
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services;

namespace DorroZa.Gui.ViewModels.PhysicalNetwork.ConnectionProperties
{
    public class ConnectionViewModelFactory : IConnectionViewModelFactory
    {
        /// <summary>
        /// These are not used here; each is handed unchanged to every view model this factory
        /// creates.
        /// </summary>
        private readonly IDialogService m_dialogService;
        private readonly IDeviceQuery m_deviceQuery;
        private readonly IUIThreadSynchronizer m_uiThreadSynchronizer;
        private readonly IMessenger m_messenger;
        private readonly IActionManager m_actionManager;
        private readonly IPortAssociationViewModelFactory m_portAssociationViewModelFactory;
        private readonly ICommandRunnerService m_commandRunnerService;
        private readonly IDevicePainter m_devicePainter;

        public ConnectionViewModelFactory(
            IDialogService dialogService,
            IDeviceQuery deviceQuery,
            IUIThreadSynchronizer uiThreadSynchronizer,
            IMessenger messenger,
            IActionManager actionManager,
            IPortAssociationViewModelFactory portAssociationViewModelFactory,
            ICommandRunnerService commandRunnerService,
            IDevicePainter devicePainter)
        {
            if (dialogService == null)
                throw new ArgumentNullException("dialogService");
            if (deviceQuery == null)
                throw new ArgumentNullException("deviceQuery");
            if (uiThreadSynchronizer == null)
                throw new ArgumentNullException("uiThreadSynchronizer");
            if (messenger == null)
                throw new ArgumentNullException("messenger");
            if (actionManager == null)
                throw new ArgumentNullException("actionManager");
            if (portAssociationViewModelFactory == null)
                throw new ArgumentNullException("portAssociationViewModelFactory");
            if (commandRunnerService == null)
                throw new ArgumentNullException("commandRunnerService");
            if (devicePainter == null)
                throw new ArgumentNullException("devicePainter");

            m_dialogService = dialogService;
            m_deviceQuery = deviceQuery;
            m_uiThreadSynchronizer = uiThreadSynchronizer;
            m_messenger = messenger;
            m_actionManager = actionManager;
            m_portAssociationViewModelFactory = portAssociationViewModelFactory;
            m_commandRunnerService = commandRunnerService;
            m_devicePainter = devicePainter;
        }

        /// <summary>
        /// The connection is not null-checked here; ConnectionViewModel's constructor throws
        /// ArgumentNullException for it. Passing true shows the aggregate's Target device as the
        /// source side, and it also changes which way each port pair is oriented.
        /// </summary>
        public IConnectionViewModel Create(IAggregatePortConnection connection, bool switchSourceAndTarget)
        {
            return new ConnectionViewModel(
                connection,
                switchSourceAndTarget,
                m_dialogService,
                m_deviceQuery,
                m_uiThreadSynchronizer,
                m_messenger,
                m_actionManager,
                m_portAssociationViewModelFactory,
                m_commandRunnerService,
                m_devicePainter
            );
        }
    }
}
