/*
 * Shows the status icons of any data context that implements the icon-list source, by copying its
 * list of icon kinds into the local Icons collection. When the data context changes, the
 * collection-changed subscription moves from the old source to the new one. Every change rebuilds
 * Icons from scratch. Icon kinds become display icons through a map that is built once and shared
 * by all instances.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Practices.ServiceLocation;
using DorroZa.Gui.ViewModels;
using DorroZa.Gui.ViewModels.PhysicalNetwork;

namespace DorroZa.Gui.View.PhysicalNetwork
{
	public partial class NodeIconList : UserControl
	{
		private static IDictionary<NodeIconType, NodeIcon> s_nodeIcons;
		public ObservableCollection<NodeIcon> Icons { get; } = new ObservableCollection<NodeIcon>();

		public NodeIconList()
		{
			InitializeComponent();
			DataContextChanged += OnDataContextChanged;
		}

		private void OnDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			DetachFromSource(e.OldValue as INodeIconListSource);
			AttachToSource(e.NewValue as INodeIconListSource);
		}

		private void AttachToSource(INodeIconListSource iconSource)
		{
			if (iconSource == null) return;

			iconSource.Icons.CollectionChanged += OnIconSourceIconsChanged;
			UpdateIcons();
		}

		private void DetachFromSource(INodeIconListSource iconSource)
		{
			if (iconSource == null) return;

			iconSource.Icons.CollectionChanged -= OnIconSourceIconsChanged;
			UpdateIcons();
		}

		private void OnIconSourceIconsChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			UpdateIcons();
		}

		private void UpdateIcons()
		{
			Icons.Clear();

			// Reads the current data context instead of the event sender, so a context that is not
			// a source leaves Icons empty.
			var icons = DataContext as INodeIconListSource;
			if (icons == null) return;

			foreach (var nodeIconType in icons.Icons)
			{
				var nodeIcon = TranslateIconType(nodeIconType);
				if (nodeIcon != null) Icons.Add(nodeIcon);
			}
		}

		private NodeIcon TranslateIconType(NodeIconType nodeIconType)
		{
			NodeIcon result;

			// The map is built on first use, with images from the resources view model found
			// through the service locator. Kinds that are not in the map return null and are left
			// out.
			if (s_nodeIcons == null)
			{
				var viewModel = ServiceLocator.Current.GetInstance<ResourcesViewModel>();
				s_nodeIcons = new Dictionary<NodeIconType, NodeIcon>
				{
					{ NodeIconType.HiddenNeighbours, new NodeIcon(viewModel.ConnectionsIcon, "This device has hidden neighbours") },
					{ NodeIconType.NewlyDetected, new NodeIcon(viewModel.NewlyDetectedIcon, "This device was newly detected") }
				};
			}

			if (s_nodeIcons.TryGetValue(nodeIconType, out result)) return result;

			return null;
		}
	}
}
