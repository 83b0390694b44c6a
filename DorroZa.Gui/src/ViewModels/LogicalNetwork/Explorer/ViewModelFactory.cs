/*
 * Creates explorer view models that share the one tree item factory passed in here.
 */
using System;

namespace DorroZa.Gui.ViewModels.LogicalNetwork.Explorer
{
	public class ViewModelFactory : IViewModelFactory
	{
		private readonly ITreeItemViewModelFactory m_treeItemViewModelFactory;

		public ViewModelFactory(ITreeItemViewModelFactory treeItemViewModelFactory)
		{
			if (treeItemViewModelFactory == null) throw new ArgumentNullException(nameof(treeItemViewModelFactory));

			m_treeItemViewModelFactory = treeItemViewModelFactory;
		}

		/// <summary>
		/// Each call returns a new explorer with no model and no selection.
		/// </summary>
		public IViewModel Create()
		{
			return new ViewModel(m_treeItemViewModelFactory);
		}
	}
}
