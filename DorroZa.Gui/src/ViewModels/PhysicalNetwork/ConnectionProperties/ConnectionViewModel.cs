/*
 * Presents one aggregate connection between two devices as a list of port associations. It also
 * offers a drawn image and an IP label for each end, a command that deletes one port connection,
 * and a background fetch of DSL signal readings. The switch flag decides which device is shown as
 * the source. Each association is then oriented so that its Source port lies on that device,
 * matched by chassis id. The signal fetch queries both ends' communication summaries in parallel
 * and writes the results into the DSL associations on the UI thread.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Input;
using ICommand = System.Windows.Input.ICommand;
using System.Windows.Media;
using Autofac;
using Autofac.Features.OwnedInstances;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using VendorBranding;
using DorroZa.Commands;
using DorroZa.Common;
using DorroZa.ApplicationServices;
using DorroZa.Services;
using DorroZa.Gui.Properties;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.PhysicalNetwork.ConnectionProperties
{
    public class ConnectionViewModel : WeViewModelBase, IConnectionViewModel
    {
        private readonly INetwork m_network;

        private readonly IAggregatePortConnection m_aggregatePortConnection;
        /// <summary>
        /// When true, the aggregate's Target is presented as the source side and vice versa.
        /// SourceNode and TargetNode read this flag.
        /// </summary>
        private readonly bool m_switchSourceAndTarget;

        private readonly IDialogService m_dialogService;
        private readonly IDeviceQuery m_deviceQuery;
        private readonly IUIThreadSynchronizer m_uiThreadSynchronizer;
        private readonly IMessenger m_messenger;
        private readonly IActionManager m_actionManager;
        private readonly IPortAssociationViewModelFactory m_portAssociationViewModelFactory;
        private readonly ICommandRunnerService m_commandRunnerService;
        private readonly IDevicePainter m_devicePainter;

        private ICommand m_removeConnection;

        public ConnectionViewModel(
            IAggregatePortConnection aggregatePortConnection,
            bool switchSourceAndTarget,
            IDialogService dialogService,
            IDeviceQuery deviceQuery,
            IUIThreadSynchronizer uiThreadSynchronizer,
            IMessenger messenger,
            IActionManager actionManager,
            IPortAssociationViewModelFactory portAssociationViewModelFactory,
            ICommandRunnerService commandRunnerService,
            IDevicePainter devicePainter)
        {
            if (aggregatePortConnection == null)
                throw new ArgumentNullException("aggregatePortConnection");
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

            // The network comes from the source device and is the one changed when a port
            // connection is removed.
            m_network = aggregatePortConnection.Source.Network;
            m_dialogService = dialogService;
            m_deviceQuery = deviceQuery;
            m_uiThreadSynchronizer = uiThreadSynchronizer;
            m_messenger = messenger;
            m_actionManager = actionManager;
            m_portAssociationViewModelFactory = portAssociationViewModelFactory;
            m_commandRunnerService = commandRunnerService;
            m_devicePainter = devicePainter;

            // These two must be set before PortAssociations is built, because
            // CreatePortAssociationViewModel reads SourceNode.
            m_aggregatePortConnection = aggregatePortConnection;
            m_switchSourceAndTarget = switchSourceAndTarget;

            // Built once from the aggregate's port connections and not refreshed from the
            // aggregate afterwards.
            PortAssociations = new ObservableCollection<IPortAssociationViewModel>(
                aggregatePortConnection.PortConnections.Select(CreatePortAssociationViewModel));
        }

        private IPortAssociationViewModel CreatePortAssociationViewModel(IPortConnection conn)
        {
            // Puts the displayed source device's port first. For example, with the switch flag
            // set, SourceNode is the aggregate's Target. A connection whose SourcePort lies on the
            // aggregate's Source device fails this chassis check and is created swapped.
            return (conn.SourcePort.Device.ChassisId == SourceNode.ChassisId)
                ? m_portAssociationViewModelFactory.Create(conn.SourcePort, conn.TargetPort)
                : m_portAssociationViewModelFactory.Create(conn.TargetPort, conn.SourcePort);
        }

        private IDeviceNode SourceNode => m_switchSourceAndTarget ? m_aggregatePortConnection.Target : m_aggregatePortConnection.Source;
        private IDeviceNode TargetNode => m_switchSourceAndTarget ? m_aggregatePortConnection.Source : m_aggregatePortConnection.Target;

        public ImageSource SourceDeviceImage
        {
            get
            {
                // Maps each named source port's name text to whether its connection is up, for the
                // device painter. Unnamed ports are skipped. ToDictionary throws if two
                // associations share a port name.
                var portConnections = PortAssociations.Where(portAssociationViewModel => portAssociationViewModel.Source?.Name != null)
                    .ToDictionary(portAssociationViewModel => portAssociationViewModel.Source.Name.ToString(), portAssociationViewModel => portAssociationViewModel.Source.PortConnection.Up);

                return GetImage(SourceNode, portConnections);
            }
        }

        public ImageSource TargetDeviceImage
        {
            get
            {
                // Same as the source image, using each association's Target port.
                var portConnections = PortAssociations.Where(portAssociationViewModel => portAssociationViewModel.Target?.Name != null)
                    .ToDictionary(portAssociationViewModel => portAssociationViewModel.Target.Name.ToString(), portAssociationViewModel => portAssociationViewModel.Target.PortConnection.Up);

                return GetImage(TargetNode, portConnections);
            }
        }

        private ImageSource GetImage(IDeviceNode node, IDictionary<string, bool> ports)
        {
            return m_devicePainter.DrawDevice(node, ports);
        }

        public string SourceDeviceLabel => SourceNode.IPAddress.ToString();
        public string TargetDeviceLabel => TargetNode.IPAddress.ToString();

        public ObservableCollection<IPortAssociationViewModel> PortAssociations { get; }

        /// <summary>
        /// Created on first read and reused afterwards. The command parameter is the association to
        /// delete.
        /// </summary>
        public ICommand RemoveConnection => m_removeConnection ?? (m_removeConnection = new RelayCommand<IPortAssociationViewModel>(DoRemovePortAssociation));

        private void DoRemovePortAssociation(IPortAssociationViewModel portAssoc)
        {
            // Any answer other than Yes returns with nothing changed.
            if (MessageBoxResult.Yes != m_dialogService.MessageBox("Do you really want to delete the connection?",
                    "Confirm", MessageBoxButton.YesNo, MessageBoxResult.No, MessageBoxImage.Question))
                return;

            // The action records the ports in displayed order, which may be the reverse of the
            // direction the network stores them in.
            m_actionManager.Register(new DeletePortConnectionAction(m_messenger, m_network, portAssoc.Source, portAssoc.Target));
            m_network.RemovePortConnection(portAssoc.Source, portAssoc.Target);
            PortAssociations.Remove(portAssoc);
        }

        /// <summary>
        /// Returns a task that completes once both ends have been queried and their updates posted.
        /// It completes at once when no association is DSL. A device flagged with an IP conflict is
        /// not queried, so its side's readings stay unset.
        /// </summary>
        public Task GetSignalStrengthsAsync(CancellationToken cancellationToken)
        {
            return Task.Factory.StartNew(() =>
            {
                // There's nothing to do if all portAssociations are not labelled as DSL..
                if (PortAssociations.All(pa => !pa.IsDsl))
                    return;

                // The continuation runs only after the command finishes and indexes the summary
                // entries by port id.
                var getSourceSignalStrengthsTask = SourceNode.IpConflict
                    ? Task.CompletedTask
                    : m_commandRunnerService.RunCommand(SourceNode, new GetCommunicationSummaryCommand(SourceNode, m_deviceQuery, cancellationToken))
                        .ContinueWith(t =>
                        {
                            // A failed command becomes an InvalidOperationException that faults
                            // this continuation and, through WaitAll, the returned task.
                            if (t.Exception != null)
                                throw new InvalidOperationException("Failed to get communication summary for source device", t.Exception.UnpackSingleAggregatedOrSelf());
                            // ToDictionary throws if the summary repeats a port id.
                            var summary = t.Result.ToDictionary(s => s.PortId, s => s);

                            // The setters raise change notices, so they run through the UI thread
                            // synchronizer. The indexer throws if the summary has no entry for a
                            // DSL port.
                            m_uiThreadSynchronizer.CallAsync(() =>
                            {
                                foreach (var portAssociation in PortAssociations.Where(pa => pa.IsDsl))
                                {
                                    // Setting SourceSignalStrength also sets
                                    // HasSourceSignalStrength to true.
                                    portAssociation.SourceSignalStrength = summary[portAssociation.Source.PortId].SignalStrength;
                                    portAssociation.SourceSNR = summary[portAssociation.Source.PortId].SNR;
                                }
                            }, false);
                        }, cancellationToken);

                // Mirrors the source query, for the target device and each association's Target
                // port.
                var getTargetSignalStrengthsTask = TargetNode.IpConflict
                    ? Task.CompletedTask
                    : m_commandRunnerService.RunCommand(TargetNode, new GetCommunicationSummaryCommand(TargetNode, m_deviceQuery, cancellationToken))
                        .ContinueWith(t =>
                        {
                            if (t.Exception != null)
                                throw new InvalidOperationException("Failed to get communication summary for target device", t.Exception.UnpackSingleAggregatedOrSelf());
                            var summary = t.Result.ToDictionary(s => s.PortId, s => s);

                            m_uiThreadSynchronizer.CallAsync(() =>
                            {
                                foreach (var portAssociation in PortAssociations.Where(pa => pa.IsDsl))
                                {
                                    portAssociation.TargetSignalStrength = summary[portAssociation.Target.PortId].SignalStrength;
                                    portAssociation.TargetSNR = summary[portAssociation.Target.PortId].SNR;
                                }
                            }, false);
                        }, cancellationToken);

                // Blocks the worker until both sides finish. A fault or cancellation in either is
                // rethrown as an AggregateException, which faults the returned task.
                Task.WaitAll(getSourceSignalStrengthsTask, getTargetSignalStrengthsTask);
            }, cancellationToken);
        }
    }
}
