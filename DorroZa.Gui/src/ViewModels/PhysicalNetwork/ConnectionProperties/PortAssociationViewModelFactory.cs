/*
 * Creates a new PortAssociationViewModel for each source and target port pair and keeps no state
 * of its own.
 */
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.PhysicalNetwork.ConnectionProperties
{
    public class PortAssociationViewModelFactory : IPortAssociationViewModelFactory
    {
        public IPortAssociationViewModel Create(IPort source, IPort target)
        {
            return new PortAssociationViewModel(source, target);
        }
    }
}
