/*
 * Offers one filter choice for each distinct VLAN id found on device nodes, and keeps that list
 * current when a device's VLAN ids change. Filter subscribes to the VlanIds collection of every
 * device it receives and records those devices in m_observedDevices, so the next call can
 * unsubscribe them. A change queues UpdateFilterInstances on the UI thread to rebuild the choices.
 */
using GalaSoft.MvvmLight.Messaging;
using DorroZa.ApplicationServices;
using DorroZa.ApplicationServices.Filtering;
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;


namespace DorroZa.Gui.ViewModels.Filtering
{
    public class VlanFilter
        : FilterBase<VlanFilterInstance>
    {
        private readonly IUIThreadSynchronizer m_uiThreadSynchronizer;
        /// <summary>
        /// Holds the devices whose VlanIds currently carry the handler. It must stay in step with
        /// HookDevice and UnhookDevice. A device listed twice was hooked twice and gets unhooked
        /// twice.
        /// </summary>
        private readonly List<IDeviceNode> m_observedDevices = new List<IDeviceNode>();

        public VlanFilter(
            IGlobalState globalState,
            INetwork network,
            IMessenger messenger,
            IUIThreadSynchronizer uiThreadSynchronizer
        )
            : base(globalState, network, messenger)
        {
            if (uiThreadSynchronizer == null)
                throw new ArgumentNullException("uiThreadSynchronizer");

            m_uiThreadSynchronizer = uiThreadSynchronizer;
        }

        protected override IEnumerable<VlanFilterInstance> Filter(IEnumerable<INetworkNode> nodes)
        {
            // Old subscriptions are removed first, so a device seen on repeated calls does not
            // carry the handler twice and trigger duplicate rebuilds.
            UnhookDevices();

            var vlanIds = new List<int>();

            foreach (var device in nodes.OfType<IDeviceNode>())
            {
                HookDevice(device);

                m_observedDevices.Add(device);

                foreach (int id in device.VlanIds)
                    vlanIds.Add(id);
            }

            // The ids are gathered eagerly above, so the hooks are in place when Filter returns;
            // only this projection is deferred. For example, ids 20, 10, 20 give the choices 10
            // and 20.
            IEnumerable<VlanFilterInstance> instances =
                from vlanId in vlanIds.Distinct().OrderBy(vlanId => vlanId)
                select new VlanFilterInstance(vlanId, MakeFilter(vlanId));

            return instances;
        }

        private void UnhookDevices()
        {
            foreach (var device in m_observedDevices)
                UnhookDevice(device);

            m_observedDevices.Clear();
        }

        private void HookDevice(IDeviceNode device)
        {
            device.VlanIds.CollectionChanged += OnVlanIdsChanged;
        }

        private void UnhookDevice(IDeviceNode device)
        {
            device.VlanIds.CollectionChanged -= OnVlanIdsChanged;
        }

        private void OnVlanIdsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // The rebuild goes through the UI thread synchronizer rather than running inside the
            // collection event.
            m_uiThreadSynchronizer.CallAsync(UpdateFilterInstances, false);
        }

        private IFilterExpression MakeFilter(int vlanId)
        {
            return new FilterExpression(
                node => {
                    var deviceNode = node as IDeviceNode;

                    return (deviceNode != null && deviceNode.VlanIds.Contains(vlanId));
                }
            );
        }
    }
}
