/*
 * Groups the hardening tab into its routing and management sub-view models, each with its own scan
 * and apply commands.
 */
using DorroZa.Gui.ViewModels.RightHandSideTabs.Security.Hardening.Management;
using DorroZa.Gui.ViewModels.RightHandSideTabs.Security.Hardening.Routing;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Security.Hardening
{
    public interface IViewModel
    {
        Routing.IViewModel Routing { get; }
        Management.IViewModel Management { get; }
    }
}
