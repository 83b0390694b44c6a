/*
 * Node view model for an IDorroZaNode. All behavior comes from NetworkNodeViewModel, which
 * receives the constructor arguments unchanged; the only thing this class adds is a constant icon
 * text.
 */
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.ApplicationServices.Filtering;
using System.Windows;
using GalaSoft.MvvmLight.Command;
using DorroZa.Models.Extensions;
using DorroZa.Diagnostics;

namespace DorroZa.Gui.ViewModels.PhysicalNetwork
{
    public class DorroZaNodeViewModel : NetworkNodeViewModel, IDorroZaNodeViewModel
    {
        public DorroZaNodeViewModel(IViewModel viewModel, IDorroZaNode node, IFilteringModeService filterModeService, ICommandRunnerService commandRunnerService)
            : base(viewModel, node, filterModeService, commandRunnerService)
        {
        }
        public override string IconText => "My PC";
    }
}
