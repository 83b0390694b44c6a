/*
 * Holds the state of the layer explorer: the root layer, the tree built from it, and the selected
 * layer. Setting Model rebuilds Roots as a single item for the root layer and listens to its
 * selection events. Selecting an item sets SelectedLayer, and setting SelectedLayer marks the
 * matching item selected. The two directions meet without looping because both setters ignore an
 * unchanged value.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using GalaSoft.MvvmLight;
using GraphX.PCL.Common;
using DorroZa.Models.LogicalNetwork;
using DorroZa.Common;

namespace DorroZa.Gui.ViewModels.LogicalNetwork.Explorer
{
	public class ViewModel : WeViewModelBase, IViewModel
	{
		#region Events

		public event Action<IViewModel, IAbstractLayer, IAbstractLayer> SelectedLayerChanged;

		#endregion

		#region Fields

		#region Dependencies

		private readonly ITreeItemViewModelFactory m_treeItemViewModelFactory;

		#endregion

		#region Local state

		private IRootLayer m_model;
		private IAbstractLayer m_selectedLayer;

		#endregion

		#endregion

		#region Constructor

		public ViewModel(ITreeItemViewModelFactory treeItemViewModelFactory)
		{
			if (treeItemViewModelFactory == null) throw new ArgumentNullException(nameof(treeItemViewModelFactory));

			m_treeItemViewModelFactory = treeItemViewModelFactory;
		}

		#endregion

		#region Properties

		public IRootLayer Model
		{
			get { return m_model; }
			set
			{
				// Assigning the same root does nothing, so the tree is not rebuilt.
				if (Equals(m_model, value)) return;
				m_model = value;
				RaisePropertyChanged();

				// The old tree stays alive elsewhere, so its relay must be detached or its
				// selections would still move SelectedLayer.
				Roots?.ForEach(r => r.IsSelectedChanged -= OnTreeItemViewModelSelectedChanged);
				// A null model leaves an empty tree rather than a null collection.
				Roots = (m_model == null) ? new ObservableCollection<ITreeItemViewModel>() : new ObservableCollection<ITreeItemViewModel>(new [] { m_treeItemViewModelFactory.Create(m_model) });
				Roots.ForEach(r => r.IsSelectedChanged += OnTreeItemViewModelSelectedChanged);
				RaisePropertyChanged(() => Roots);
			}
		}

		private void OnTreeItemViewModelSelectedChanged(ITreeItemViewModel treeItemViewModel, bool isSelected)
		{
			// Deselection is ignored; only a newly selected item changes the layer.
			if (!isSelected) return;
			SelectedLayer = treeItemViewModel.Model;
		}

		public ObservableCollection<ITreeItemViewModel> Roots { private set; get; }

		public IAbstractLayer SelectedLayer
		{
			get { return m_selectedLayer; }
			set
			{
				// Reference comparison stops the loop: marking the item selected raises its event,
				// which sets this property to the same layer and returns here.
				if (ReferenceEquals(m_selectedLayer, value)) return;
				var old = m_selectedLayer;
				m_selectedLayer = value;
				RaisePropertyChanged();
				SelectedLayerChanged?.Invoke(this, old, m_selectedLayer);
				var treeItem = (Roots == null) ? null : FindTreeItem(Roots, m_selectedLayer);
				if (treeItem != null) treeItem.IsSelected = true;
			}
		}

		/// <summary>
		/// Depth-first search comparing layers by reference; returns null when the layer is not in
		/// the tree.
		/// </summary>
		private ITreeItemViewModel FindTreeItem(IEnumerable<ITreeItemViewModel> treeItems, IAbstractLayer layer)
		{
			foreach (var tree in treeItems)
			{
				if (tree.Model == layer) return tree;
				var res = FindTreeItem(tree.Children, layer);
				if (res != null) return res;
			}
			return null;
		}

		#endregion
	}
}
