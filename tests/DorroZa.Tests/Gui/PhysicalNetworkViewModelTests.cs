/*
 * Tests two view-model behaviours in the physical network view. A PortAssociationViewModel must
 * report a signal reading even when the assigned value equals the type's default. A disposed
 * DorroZaNodeViewModel must raise no PropertyChanged when the filter expression, the filtering
 * mode or the node's tags change afterwards. The second test wires a real FilteringModeService and
 * command runner over an AppKit project, with a Topology stub in which Graph is the only working
 * part.
 */
using System;
using System.Collections.Generic;
using DorroZa.ApplicationServices;
using DorroZa.ApplicationServices.Filtering;
using DorroZa.ApplicationServices.Tagging;
using DorroZa.Gui.ViewModels.PhysicalNetwork;
using DorroZa.Services;
using DorroZa.Tests.ApplicationServices;
using DorroZa.Tests.Models;
using DorroZa.Tests.Services;
using log4net;
using Xunit;
using ConnectionProperties = DorroZa.Gui.ViewModels.PhysicalNetwork.ConnectionProperties;

namespace DorroZa.Tests.Gui
{
    public class PhysicalNetworkViewModelTests
    {
        [Fact]
        public void ASignalReadingEqualToTheDefaultStillCountsAsAReading()
        {
            var kit = new ModelKit();
            var pair = new ConnectionProperties.PortAssociationViewModel(kit.VendorDevice("10.0.0.1").Ports[0], kit.VendorDevice("10.0.0.2").Ports[0]);

            // Both sides get default(SignalStrength), so the Has flags must come from the
            // assignment, not from comparing the value with the default.
            pair.SourceSignalStrength = default(SignalStrength);
            pair.TargetSignalStrength = default(SignalStrength);

            Assert.True(pair.HasSourceSignalStrength);
            Assert.True(pair.HasTargetSignalStrength);
        }

        [Fact]
        public void ADisposedNodeViewModelNoLongerFollowsTheFilter()
        {
            using (var kit = new AppKit())
            using (var folder = new TempFolder())
            {
                // The filtering service works on the kit's project, which also holds the PC node
                // added below.
                var filtering = new FilteringModeService(new GlobalState { CurrentlyOpenProject = kit.Project });
                var runner = new DorroZa.ApplicationServices.CommandRunner.Service(new InlineUiThread(), folder.Settings(), new RunningCommands(),
                    LogManager.GetLogger(typeof(PhysicalNetworkViewModelTests)));
                var viewModel = new DorroZaNodeViewModel(new Topology(), kit.AddPc(), filtering, runner);
                var raised = 0;
                // Counts every PropertyChanged raised after this point.
                viewModel.PropertyChanged += (s, e) => raised++;

                // Disposed before any change, so none of the three changes below may reach the
                // view model.
                viewModel.Dispose();
                filtering.CurrentFilterExpression = new FilterExpression(n => true);
                filtering.CurrentMode = filtering.AvailableModes[0];
                // Tags the node through its attached ITagHolder, the third change the view model
                // must ignore.
                viewModel.NodeModel.GetAttachedObject<ITagHolder>().AddTag(CommonTags.Selection);

                Assert.Equal(0, raised);
            }
        }

        /// <summary>
        /// Graph is the only member with a real value; the commands and core are null, and every
        /// event accepts and discards handlers.
        /// </summary>
        private sealed class Topology : IViewModel
        {
            public IGraph Graph { get; } = new Graph();
            public System.Windows.Input.ICommand AddDevice => null;
            public ILogicCore TheCore => null;
            public event Action<INetworkNodeViewModel> PanToNodeEvent { add { } remove { } }
            public event Action<IEnumerable<INetworkNodeViewModel>> PanToFilteredNodes { add { } remove { } }
            public event Action AutoLayoutRequested { add { } remove { } }
            public event Action<IViewModel, IConnectionViewModel> ConnectionAdded { add { } remove { } }
            public event Action<IViewModel, IConnectionViewModel> ConnectionRemoved { add { } remove { } }
            public event Action<IViewModel, INetworkNodeViewModel> NodeAdded { add { } remove { } }
            public event Action<IViewModel, INetworkNodeViewModel> NodeRemoved { add { } remove { } }
            public event Action GraphWasReset { add { } remove { } }
        }
    }
}
