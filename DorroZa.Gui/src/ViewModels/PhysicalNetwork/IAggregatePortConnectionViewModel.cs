/*
 * Physical connection that bundles several port links: link state, whether there is more than one
 * link, whether any was added by hand, and the physical layer.
 */
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.PhysicalNetwork
{
    public interface IAggregatePortConnectionViewModel : IConnectionViewModel
    {
        new IAggregatePortConnection Model { get; }
        bool Up { get; }
        bool HasMoreThanOneConnection { get; }
        bool IsAnyConnectionManuallyAdded { get; }

        PhysicalLayer PhysicalLayer { get; }
    }
}
