using GraphX.PCL.Common.Models;

namespace DorroZa.Gui.ViewModels.PhysicalNetwork
{
  /// <summary>
  /// Used to represent arrow helper properties in DorroZa visualization. Should not be handled globally as NetworkArrowViewModel. 
  /// Cant be nested as the parent ViewModel of an edge. 
  /// </summary>
  internal class NetworkNodeViewModelEdgeBase : EdgeBase<INetworkNodeViewModel>
  {
    /// <summary>
    /// Weight starts at 1.0; ConnectionViewModel passes its Weight and routing points through to
    /// this object.
    /// </summary>
    public NetworkNodeViewModelEdgeBase(INetworkNodeViewModel source, INetworkNodeViewModel target)
      : base(source, target, 1.0)
    {
    }
  }
}
