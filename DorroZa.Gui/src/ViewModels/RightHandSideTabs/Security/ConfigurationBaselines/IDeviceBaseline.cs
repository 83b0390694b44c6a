using System.Net;

using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Security.ConfigurationBaselines
{
    /// <summary>
    /// Pretty much read-only view of a device suited for Baselines tab.
    /// </summary>
    public interface IDeviceBaseline
    {
        string Hostname { get; }
        string Location { get; }
        IPAddress IPAddress { get; }
        IVendorDeviceNode Device { get; }

        IConfigurationBaseline ConfigurationBaseline { get; }
        void Apply();
    }
}
