/*
 * Creates tree items for layers, passing itself so each item builds its children the same way.
 */
using DorroZa.Models.LogicalNetwork;

namespace DorroZa.Gui.ViewModels.LogicalNetwork.Explorer
{
	public class TreeItemViewModelFactory : ITreeItemViewModelFactory
	{
		public ITreeItemViewModel Create(IAbstractLayer layer)
		{
			return new TreeItemViewModel(layer, this);
		}
	}
}
