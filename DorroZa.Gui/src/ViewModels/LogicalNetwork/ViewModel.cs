/*
 * Drives the logical network view. It sets up the graph and its layout engine, opens the first
 * logical network of the current project, and shows one layer at a time as CurrentLayer, a layer
 * view model that is disposed when replaced. The explorer tree, bread crumbs and ShowLayer all
 * lead to the same path: a new layer view model, with the explorer's selection kept in step.
 * Commands let the user group the selected nodes into a new layer or expand one selected layer
 * node back into its nodes.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ICommand = System.Windows.Input.ICommand;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using DorroZa.Models.LogicalNetwork;
using DorroZa.ApplicationServices;
using DorroZa.Common;
using DorroZa.Gui.ViewModels.LogicalNetwork.Explorer;
using System.Collections.ObjectModel;
using BreadCrumb = DorroZa.Gui.Controls.BreadCrumb;

namespace DorroZa.Gui.ViewModels.LogicalNetwork
{
	public class ViewModel : WeViewModelBase, IViewModel
	{
		#region Fields

		private readonly ILayerViewModelFactory m_layerViewModelFactory;
		private readonly ISelectionService m_selectionService;
		private readonly RelayCommand m_makeLayerOfSelected, m_expandSelectedLayer;
		private readonly RelayCommand<BreadCrumb> m_breadCrumbSelected;
		private readonly Explorer.IViewModel m_explorer;
		private readonly IDialogService m_dialogService;

		private INetwork m_logicalNetwork;
		private ILayerViewModel m_currentLayer;

		#endregion

		#region Constructor

		public ViewModel(IGraphFactory graphFactory, ILogicCoreFactory logicCoreFactory, IGlobalState globalState, ILayerViewModelFactory layerViewModelFactory, ISelectionService selectionService, Explorer.IViewModelFactory explorerViewModelFactory, IDialogService dialogService)
		{
			if (graphFactory == null) throw new ArgumentNullException(nameof(graphFactory));
			if (logicCoreFactory == null) throw new ArgumentNullException(nameof(logicCoreFactory));
			if (globalState == null) throw new ArgumentNullException(nameof(globalState));
			if (layerViewModelFactory == null) throw new ArgumentNullException(nameof(layerViewModelFactory));
			if (selectionService == null) throw new ArgumentNullException(nameof(selectionService));
			if (explorerViewModelFactory == null) throw new ArgumentNullException(nameof(explorerViewModelFactory));
			if (dialogService == null) throw new ArgumentNullException(nameof(dialogService));

			// Layout uses Kamada-Kawai with at most 100 iterations, no edge routing and
			// synchronous computation.
			Graph = graphFactory.Create();
			
			var logicCore = logicCoreFactory.Create(Graph);
			logicCore.DefaultLayoutAlgorithm = GraphX.PCL.Common.Enums.LayoutAlgorithmTypeEnum.KK;
			logicCore.DefaultLayoutAlgorithmParams = logicCore.AlgorithmFactory.CreateLayoutParameters(GraphX.PCL.Common.Enums.LayoutAlgorithmTypeEnum.KK);
			((GraphX.PCL.Logic.Algorithms.LayoutAlgorithms.KKLayoutParameters)logicCore.DefaultLayoutAlgorithmParams).MaxIterations = 100;
			logicCore.DefaultOverlapRemovalAlgorithm = GraphX.PCL.Common.Enums.OverlapRemovalAlgorithmTypeEnum.None;
			logicCore.DefaultOverlapRemovalAlgorithmParams = logicCore.AlgorithmFactory.CreateOverlapRemovalParameters(GraphX.PCL.Common.Enums.OverlapRemovalAlgorithmTypeEnum.None);
			((GraphX.PCL.Logic.Algorithms.OverlapRemoval.OverlapRemovalParameters)logicCore.DefaultOverlapRemovalAlgorithmParams).HorizontalGap = 50f;
			((GraphX.PCL.Logic.Algorithms.OverlapRemoval.OverlapRemovalParameters)logicCore.DefaultOverlapRemovalAlgorithmParams).VerticalGap = 50f;
			logicCore.DefaultEdgeRoutingAlgorithm = GraphX.PCL.Common.Enums.EdgeRoutingAlgorithmTypeEnum.None;
			logicCore.AsyncAlgorithmCompute = false;
			TheCore = logicCore;
			
			m_layerViewModelFactory = layerViewModelFactory;
			m_selectionService = selectionService;
			m_dialogService = dialogService;

			m_makeLayerOfSelected = new RelayCommand(DoMakeLayerOfSelected, CanMakeLayerOfSelected);
			m_expandSelectedLayer = new RelayCommand(DoExpandSelectedLayer, CanExpandSelectedLayer);
			m_breadCrumbSelected = new RelayCommand<BreadCrumb>(DoHandleBreadCrumb);

			m_explorer = explorerViewModelFactory.Create();
			// Picking a layer in the explorer tree shows that layer here.
			m_explorer.SelectedLayerChanged += OnExplorerSelectedLayerChanged;
			BreadCrumbs = new ObservableCollection<BreadCrumb>();

			globalState.CurrentlyOpenProjectChanged += OnProjectChanged;
			// A project already open at construction is shown at once; later changes arrive
			// through OnProjectChanged.
			if (globalState.CurrentlyOpenProject != null) SetProject(globalState.CurrentlyOpenProject);
		}

		private void SetProject(Models.IProject project)
		{
			// Closing a project disposes the shown layer and clears the explorer and network, so
			// Title becomes empty.
			if (project == null)
			{
				CurrentLayer?.Dispose();
				CurrentLayer = null;
				Explorer.Model = null;
				m_logicalNetwork = null;
			}
			else
			{
				// A project without a logical network gets one created with this name, so there is
				// always a network to show.
				m_logicalNetwork = project.LogicalNetworks.Any() ? project.LogicalNetworks.First() : project.CreateLogicalNetwork("Logical Network");
				Explorer.Model = m_logicalNetwork.RootLayer;
				var oldLayer = CurrentLayer;
				CurrentLayer = m_layerViewModelFactory.Create(m_logicalNetwork.RootLayer);
				// The old layer view model is disposed only when the factory returned a different
				// instance, so a reused one stays usable.
				if (!ReferenceEquals(oldLayer, CurrentLayer)) oldLayer?.Dispose();
			}
		}

		private void OnProjectChanged(Models.IProject project)
		{
			SetProject(project);
		}

		#endregion

		#region Methods

		/// <summary>
		/// Trace: the explorer raises SelectedLayerChanged for the new layer, which calls ShowLayer
		/// again; that second pass creates the layer view model once more, and its explorer update
		/// stops because the layer is unchanged.
		/// </summary>
		public void ShowLayer(IAbstractLayer layer)
		{
			var oldLayer = CurrentLayer;
			CurrentLayer = m_layerViewModelFactory.Create(layer);
			if (!ReferenceEquals(oldLayer, CurrentLayer)) oldLayer?.Dispose();
			m_explorer.SelectedLayer = layer;
		}

		#endregion

		#region Properties

		public IGraph Graph { get; }
		public ILogicCore TheCore { get; }
		public Explorer.IViewModel Explorer => m_explorer;

		public string Title => m_logicalNetwork?.Name ?? "";

		private void OnExplorerSelectedLayerChanged(Explorer.IViewModel viewModel, IAbstractLayer oldLayer, IAbstractLayer newLayer)
		{
			ShowLayer(newLayer);
		}

		public ILayerViewModel CurrentLayer
		{
			get { return m_currentLayer; }
			private set
			{
				// Assigning the same instance raises nothing and keeps the bread crumbs as they
				// are.
				if (ReferenceEquals(m_currentLayer, value)) return;
				var old = m_currentLayer;
				m_currentLayer = value;
				RaisePropertyChanged();
				CurrentLayerChanged?.Invoke(old, value);

				// Bread crumbs are rebuilt after listeners have seen the new layer.
				UpdateBreadCrumbs();
			}
		}
		public event Action<ILayerViewModel, ILayerViewModel> CurrentLayerChanged;

		public ICommand MakeLayerOfSelected => m_makeLayerOfSelected;
		private void DoMakeLayerOfSelected()
		{
			// The validator rejects empty or blank names, so a returned name always has text.
			var name = m_dialogService.TextInputDialog($"Please provide a layer name", "", str => !string.IsNullOrWhiteSpace(str));
			// A null result ends the command without changing the network.
			if (name == null) return;
			var itemsToMove = m_selectionService.SelectedLayeredNodesAsListOf<INode>();
			// The selected nodes are moved into a new layer inside the current one, whose node
			// takes the last selected node's position.
			var newlayer = m_currentLayer.Model.ReduceToLayer(itemsToMove);
			newlayer.Name = name;
			newlayer.LayerNode.Position = itemsToMove.Last().Position;
		}
		/// <summary>
		/// The command can run when at least one node is selected.
		/// </summary>
		private bool CanMakeLayerOfSelected() { return m_selectionService.SelectedLayeredNodesAs<INode>().Any(); }

		public ICommand ExpandSelectedLayer => m_expandSelectedLayer;
		private void DoExpandSelectedLayer()
		{
			// Single holds because the command can only run with exactly one selected layer node.
			var layerNode = m_selectionService.SelectedLayeredNodesAs<ILayerNode>().Single();
			m_currentLayer.Model.ExpandLayerToNodes(layerNode.Layer);
		}
		private bool CanExpandSelectedLayer() { return m_selectionService.SelectedLayeredNodesAs<ILayerNode>().Count() == 1; }

		public ObservableCollection<BreadCrumb> BreadCrumbs { get; }
		public ICommand BreadCrumbSelected => m_breadCrumbSelected;
		private void DoHandleBreadCrumb(BreadCrumb breadCrumb)
		{
			// The bread crumb's model is always a layer, as UpdateBreadCrumbs creates them.
			ShowLayer((IAbstractLayer)breadCrumb.Model);
		}
		/// <summary>
		/// Walks from the current layer up its parents, inserting each at the front, so the root
		/// comes first; root, A, B gives crumbs Root, A, B. No current layer leaves the list empty.
		/// </summary>
		private void UpdateBreadCrumbs()
		{
			var model = m_currentLayer?.Model;
			BreadCrumbs.Clear();
			while (model != null)
			{
				var layer = model as ILayer;
				BreadCrumbs.Insert(0, new BreadCrumb(layer?.Name ?? "Root", model));
				model = model.Parent;
			}
		}

		#endregion
	}
}
