/*
 * Gathers the Security tab's four sub-view models, for baselines, MAC filtering, 802.1X port
 * access and hardening, each under a property named after its namespace.
 */
using DorroZa.Gui.ViewModels.RightHandSideTabs.Security.ConfigurationBaselines;
using DorroZa.Gui.ViewModels.RightHandSideTabs.Security.Hardening;
using DorroZa.Gui.ViewModels.RightHandSideTabs.Security.MacFilter;
using DorroZa.Gui.ViewModels.RightHandSideTabs.Security.PortAccess8021x;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Security
{
    /// <summary>
    /// Provides model-dependent members of the Security Tab.
    /// </summary>
    public interface IViewModel
    {
        /// <summary>
        /// The types are namespace-qualified because each imported sub-area declares its own
        /// IViewModel.
        /// </summary>
        ConfigurationBaselines.IViewModel Baselines { get; }
        MacFilter.IViewModel MacFilter { get; }
        PortAccess8021x.IViewModel PortAccess8021x { get; }
        Hardening.IViewModel Hardening { get; }
    }
}
