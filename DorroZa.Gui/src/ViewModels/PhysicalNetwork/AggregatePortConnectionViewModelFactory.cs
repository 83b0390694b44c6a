/*
 * Builds aggregate connection view models, passing all arguments to the constructor, which throws
 * on any null argument.
 */
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.PhysicalNetwork
{
  public class AggregatePortConnectionViewModelFactory : IAggregatePortConnectionViewModelFactory
  {
    public IAggregatePortConnectionViewModel Create(IAggregatePortConnection connection, IDeviceNodeViewModel source,
      IDeviceNodeViewModel target)
    {
      return new AggregatePortConnectionViewModel(connection, source, target);
    }
  }
}
