/*
 * Extends the general connection view model with the underlying connection model and a
 * PhysicalLayer value.
 */
using GraphX.PCL.Common.Interfaces;
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.PhysicalNetwork
{
    public interface IDorroZaConnectionViewModel : IConnectionViewModel
    {
        IDorroZaConnection Model { get; }
        PhysicalLayer PhysicalLayer { get; }
    }
}
