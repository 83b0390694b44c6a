/*
 * A GraphX edge between two node view models that starts with a weight of 1.
 */
using GraphX.PCL.Common.Models;

namespace DorroZa.Gui.ViewModels.LogicalNetwork
{
    public class LayerNodeViewModelEdgeBase : EdgeBase<INodeViewModel>
    {
        public LayerNodeViewModelEdgeBase(INodeViewModel source, INodeViewModel target)
            : base(source, target, 1)
        {}

    }
}
