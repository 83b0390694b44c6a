/*
 * Builds one node of the layer explorer tree for a layer, with a child item for each layer node it
 * contains. Because the factory creates each child through this constructor, building the root
 * item builds the whole subtree. Selection changes of any descendant are passed up through
 * IsSelectedChanged, so whoever listens on the top item hears about the whole tree. Children
 * follow layer nodes being added or removed and are kept ordered by label.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DorroZa.ApplicationServices;
using DorroZa.Common;
using System.Collections.ObjectModel;
using DorroZa.Models.LogicalNetwork;

namespace DorroZa.Gui.ViewModels.LogicalNetwork.Explorer
{
	public class TreeItemViewModel : WeViewModelBase, ITreeItemViewModel
	{
		#region Events

		public event Action<ITreeItemViewModel, bool> IsSelectedChanged;

		#endregion

		#region Fields

		#region Dependencies

		private readonly ITreeItemViewModelFactory m_treeItemViewModelFactory;

		#endregion

		#region Local state

		private bool m_isSelected;

		#endregion

		#endregion

		#region Constructor

		public TreeItemViewModel(IAbstractLayer model, ITreeItemViewModelFactory treeItemViewModelFactory)
		{
			if (model == null) throw new ArgumentNullException(nameof(model));
			if (treeItemViewModelFactory == null) throw new ArgumentNullException(nameof(treeItemViewModelFactory));
			
			Model = model;
			m_treeItemViewModelFactory = treeItemViewModelFactory;
	
			var layer = Model as ILayer;
			// The root layer is not an ILayer and has the fixed label "Root", so only named layers
			// need this refresh.
			if (layer != null) layer.NameChanged += (_, __) => RaisePropertyChanged(() => Label);

			// Nodes that are not layer nodes are skipped; only nested layers appear in the tree.
			Children = new ObservableCollection<ITreeItemViewModel>(model.Nodes.OfType<ILayerNode>().Select(n => treeItemViewModelFactory.Create(n.Layer)));
			// Relaying child events makes a selection anywhere below this item arrive at the top
			// item's listeners.
			Children.ForEach(c => c.IsSelectedChanged += OnChildIsSelectedChanged);

			Model.NodeAdded += OnNodeAdded;
			Model.NodeRemoved += OnNodeRemoved;

			ResortChildren();
		}

		private void OnChildIsSelectedChanged(ITreeItemViewModel treeItemViewModel, bool isSelected)
		{
			IsSelectedChanged?.Invoke(treeItemViewModel, isSelected);
		}

		#endregion

		#region Properties

		public IAbstractLayer Model { get; }
		public string Label => Model is IRootLayer ? "Root" : ((ILayer)Model).Name;
		public ObservableCollection<ITreeItemViewModel> Children { get; private set; }

		public bool IsSelected
		{
			set
			{
				// Setting the same value raises nothing, which ends selection round trips with the
				// explorer.
				if (m_isSelected == value) return;
				m_isSelected = value;
				RaisePropertyChanged();
				// The item reports itself, so parents pass on the item that actually changed.
				IsSelectedChanged?.Invoke(this, value);
			}
			get { return m_isSelected; }
		}

		#endregion

		#region Event Handling

		private void OnNodeAdded(IAbstractLayer layer, INode node)
		{
			var layerNode = node as ILayerNode;
			if (layerNode == null) return;

			// A renamed child can change the sort order, so its layer's name changes trigger a
			// resort.
			layerNode.Layer.NameChanged += OnLayerNameChanged;
			var child = m_treeItemViewModelFactory.Create(layerNode.Layer);
			child.IsSelectedChanged += OnChildIsSelectedChanged;
			Children.Add(child);

			ResortChildren();
		}
		private void OnNodeRemoved(IAbstractLayer layer, INode node)
		{
			var layerNode = node as ILayerNode;
			if (layerNode == null) return;

			layerNode.Layer.NameChanged -= OnLayerNameChanged;
			// Single throws unless exactly one child wraps the removed layer.
			var child = Children.Single(c => c.Model == layerNode.Layer);
			child.IsSelectedChanged -= OnChildIsSelectedChanged;
			Children.Remove(child);
		}

		private void OnLayerNameChanged(ILayer layer, string name)
		{
			ResortChildren();
		}

		/// <summary>
		/// Example: children labelled B, A, C become A, B, C, compared by Label with the default
		/// string order.
		/// </summary>
		private void ResortChildren()
		{
			// Builds a new collection rather than sorting in place, and tells the view of it.
			Children = new ObservableCollection<ITreeItemViewModel>(Children.OrderBy(n => n.Label));
			RaisePropertyChanged(() => Children);
		}

		#endregion
	}
}
