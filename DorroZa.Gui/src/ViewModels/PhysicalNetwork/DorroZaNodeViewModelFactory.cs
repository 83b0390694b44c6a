/*
 * Builds node view models for IDorroZaNode models. The filtering-mode and command-runner services
 * are taken once at construction and shared by every view model it creates. Each Create call
 * supplies only the owning topology view model and the node.
 */
using DorroZa.ApplicationServices.Filtering;
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.PhysicalNetwork
{
    public class DorroZaNodeViewModelFactory : IDorroZaNodeViewModelFactory
    {
        private readonly IFilteringModeService m_fileringModeService;
        private readonly ICommandRunnerService m_commandRunnerService;

        public DorroZaNodeViewModelFactory(IFilteringModeService fileringModeService, ICommandRunnerService commandRunnerService)
        {
            m_fileringModeService = fileringModeService;
            m_commandRunnerService = commandRunnerService;
        }

        public IDorroZaNodeViewModel Create(IViewModel topologyViewModel, IDorroZaNode node)
        {
            return new DorroZaNodeViewModel(topologyViewModel, node, m_fileringModeService, m_commandRunnerService);
        }
    }
}
