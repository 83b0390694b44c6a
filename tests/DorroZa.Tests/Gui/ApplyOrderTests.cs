/*
 * Checks the move-up and move-down commands of a configuration device list. The list order is the
 * apply order, so a selected block already at the top or bottom must stay where it is. The test
 * subclasses the list view model base with a minimal item type. It passes a selection service that
 * never selects anything, so only the commands change the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorroZa.ApplicationServices;
using DorroZa.Gui.ViewModels.Common;
using DorroZa.Models.LogicalNetwork;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Tests.Models;
using Xunit;

namespace DorroZa.Tests.Gui
{
    /// <summary>
    /// The order of a configuration tab's device list is the order its settings are applied in.
    /// </summary>
    public class ApplyOrderTests
    {
        [Fact]
        public void A_selected_block_at_either_end_keeps_its_order_when_moved_further()
        {
            var kit = new ModelKit();
            var items = Enumerable.Range(1, 4).Select(n => new Item(kit.Add(kit.VendorDevice("192.168.2." + (200 + n))))).ToArray();
            var list = new DeviceList();
            foreach (var item in items) list.Devices.Add(item);

            // Items 0 and 1 already sit at the top. Moving up must leave the list unchanged rather
            // than swap or wrap the pair.
            list.SelectedDevices.Add(items[0]);
            list.SelectedDevices.Add(items[1]);
            list.MoveUp.Execute(null);
            Assert.Equal(items, list.Devices);

            // The selection is cleared first so that items 0 and 1 are not moved down with the
            // bottom pair.
            list.SelectedDevices.Clear();
            list.SelectedDevices.Add(items[2]);
            list.SelectedDevices.Add(items[3]);
            list.MoveDown.Execute(null);
            Assert.Equal(items, list.Devices);
        }

        /// <summary>
        /// The smallest INodeOwner possible: it only wraps the vendor node.
        /// </summary>
        private sealed class Item : INodeOwner
        {
            public Item(IVendorDeviceNode model) { Model = model; }

            public IVendorDeviceNode Model { get; }
        }

        private sealed class DeviceList : CfgNodeListViewModelBase<Item>
        {
            /// <summary>
            /// The base gets an empty selection, a fresh GlobalState, and a filter that accepts
            /// every node.
            /// </summary>
            public DeviceList() : base(new NoSelection(), new GlobalState(), node => true) { }

            protected override void Add(IVendorDeviceNode vendorDevice) => Devices.Add(new Item(vendorDevice));

            /// <summary>
            /// Apply does nothing here, because only the list order is tested.
            /// </summary>
            protected override void CommandApply() { }
        }

        /// <summary>
        /// Always reports nothing selected. Its event accessors drop handlers, so no change event
        /// is ever raised.
        /// </summary>
        private sealed class NoSelection : ISelectionService
        {
            public IEnumerable<INetworkNode> SelectedNetworkNodes => new INetworkNode[0];
            public event Action<IEnumerable<INetworkNode>> SelectedNetworkNodesChanged { add { } remove { } }
            public IEnumerable<INode> SelectedLayeredNodes => new INode[0];
            public event Action<IEnumerable<INode>> SelectedLayeredNodesChanged { add { } remove { } }
            public bool MultiSelectEnabled => false;
        }
    }
}
