/*
 * Declares one MAC filter address entry: a wildcard MAC, its organization and its owning port,
 * with Clone to duplicate it.
 */
using DorroZa.Common;
using DorroZa.Services.TaldeVik.Fdb;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Security.MacFilter
{
    public interface IAddress
    {
        MacAddressWildcard Mac { get; set; }
        string Organization { get; set; }
        bool IsDevice { get; }
        IPort Port { get; set; }

        bool IsVendorAddress { get; }

        IAddress Clone();
    }
}
