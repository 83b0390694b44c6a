/*
 * Creates the view model for one pairing of a source port with a target port.
 */
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.PhysicalNetwork.ConnectionProperties
{
    public interface IPortAssociationViewModelFactory
    {
        IPortAssociationViewModel Create(IPort source, IPort target);
    }
}
