/*
 * Picks the node view model type from the model's runtime type and passes the shared selection,
 * alarm and UI thread services to each new view model. A device node becomes a
 * DeviceNodeViewModel. Any other node is treated as a layer node.
 */
using System;
using DorroZa.ApplicationServices;
using DorroZa.ApplicationServices.Alarms;
using DorroZa.Models.LogicalNetwork;
using DorroZa.Common;

namespace DorroZa.Gui.ViewModels.LogicalNetwork
{
    public class NodeViewModelFactory : INodeViewModelFactory
    {
        private readonly ISelectionService m_selectionService;
        private readonly IAlarmService m_alarmService;
        private readonly IUIThreadSynchronizer m_uiThreadSynchronizer;

        public NodeViewModelFactory(ISelectionService selectionService, IAlarmService alarmService, IUIThreadSynchronizer uiThreadSynchronizer)
        {
            if (selectionService == null) throw new ArgumentNullException("selectionService");
            if (alarmService == null) throw new ArgumentNullException("alarmService");
            if (uiThreadSynchronizer == null) throw new ArgumentNullException("uiThreadSynchronizer");

            m_selectionService = selectionService;
            m_alarmService = alarmService;
            m_uiThreadSynchronizer = uiThreadSynchronizer;
        }

        public INodeViewModel Create(INode node)
        {
            // The as cast gives null for non-device nodes, so they fall through to the layer case.
            var deviceNode = node as IDeviceNode;
            if (deviceNode != null)
                return new DeviceNodeViewModel(deviceNode, m_selectionService, m_alarmService, m_uiThreadSynchronizer);

            // The direct cast throws InvalidCastException for a node that is neither a device node
            // nor an ILayerNode.
            return new LayerNodeViewModel((ILayerNode)node, m_selectionService, m_alarmService, m_uiThreadSynchronizer);
        }
    }
}
