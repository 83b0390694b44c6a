/*
 * Mirrors an IViewModel's graph of node and connection view models into a GraphX GraphLayout
 * hosted in a ZoomControl, and turns mouse, messenger and view model events into changes on that
 * layout. Vertex controls and node view models push positions to each other, with a reentrancy
 * guard stopping the echo back. Selection is never set directly: nodes gain or lose the Selection
 * tag on their model's attached ITagHolder. Every programmatic or dragged move (auto layout,
 * align, distribute, end of a drag) is registered with IActionManager as a MoveAction of old/new
 * positions keyed by node model. View model events are hooked whenever DataContext changes, and
 * messenger registrations are skipped in design mode.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using GraphX;
using GraphX.Controls;
using GraphX.Controls.Models;
using GraphX.PCL.Common.Enums;
using GraphX.PCL.Common.Interfaces;
using Microsoft.Practices.ServiceLocation;
using QuikGraph;
using DorroZa.ApplicationServices;
using DorroZa.Common;
using DorroZa.Gui.Controls;
using DorroZa.Gui.LayoutAlgorithms;
using DorroZa.Gui.Messages;
using DorroZa.Gui.ViewModels.PhysicalNetwork;
using DorroZa.Models.PhysicalNetwork;
using ICommand = System.Windows.Input.ICommand;

namespace DorroZa.Gui.View.PhysicalNetwork
{
  using DorroZa.ApplicationServices.Discovery;

  /// <summary>
  /// Interaction logic for View.xaml
  /// </summary>
  public partial class View
  {
    /// <summary>
    /// When this changes, OnIsLayoutLockedChanged turns vertex dragging off for true and back on
    /// for false; the default is unlocked.
    /// </summary>
    public static readonly DependencyProperty IsLayoutLockedProperty = DependencyProperty.Register(
      nameof(IsLayoutLocked),
      typeof(bool),
      typeof(View),
      new PropertyMetadata(false, (o, args) => (o as View)?.OnIsLayoutLockedChanged()));
    /// <summary>
    /// Read-only registration, so only this class can set AlignTop, through its private setter; the
    /// constructor assigns it once, unlike the other align commands, which build a new command on
    /// every read.
    /// </summary>
    public static readonly DependencyPropertyKey AlignTopPropertyKey = DependencyProperty.RegisterReadOnly(
      "AlignTop",
      typeof(ICommand),
      typeof(View),
      new PropertyMetadata(null));
    public static readonly DependencyProperty AlignTopProperty = AlignTopPropertyKey.DependencyProperty;
    /// <summary>
    /// Built in the constructor with a single "Add device..." item and opened by
    /// ShowEmptySpaceContextMenu after a right-click on empty canvas.
    /// </summary>
    private readonly ContextMenu m_emptySpaceContextMenu;
    private readonly MenuItem m_addDeviceMenuItem;
    /// <summary>
    /// The add-device window that is currently open, or null; OnAddDevice uses it to keep at most
    /// one such window, and the window's callbacks reset it to null.
    /// </summary>
    private AddDevicePopupControl m_currentAddDevicePopupControl;
    /// <summary>
    /// Graph-coordinate point of the last empty-space right-click; written before the menu opens
    /// and passed to the popup as DeviceLocation.
    /// </summary>
    private Point m_addDevicePoint;
    /// <summary>
    /// Filled lazily by the SelectionService property on first use.
    /// </summary>
    private ISelectionService m_selectionService;
    /// <summary>
    /// The currently bound view model, kept so that its handlers can be detached when DataContext
    /// changes to something else.
    /// </summary>
    private IViewModel m_viewModel;
    /// <summary>
    /// Snapshot of selected node positions, taken on left press over a vertex and compared on left
    /// release to register a move; null between presses.
    /// </summary>
    private VertexPositionTracker m_positionTracker;

    public View()
    {
      InitializeComponent();

      // The messenger and service locator are only used outside the designer. On new devices the
      // zoom-to-fill is queued at ApplicationIdle priority, so it runs after the dispatcher has
      // finished its pending layout and render work.
      if (!ViewModelBase.IsInDesignModeStatic)
      {
        // Messages
        ServiceLocator.Current.GetInstance<IMessenger>().Register<NewDevicesFoundMessage>(this, a => this.Dispatcher.InvokeAsync(ZoomControl.ZoomToFill, System.Windows.Threading.DispatcherPriority.ApplicationIdle));

        // Plumbing
        GraphLayout.ControlFactory = new GraphControlFactory();

        // Bind to graph used in GraphLayout
        DataContextChanged += (sender, args) =>
        {
          // Handlers on the old view model are removed first; otherwise it would keep driving this
          // view after it is no longer the DataContext.
          if (m_viewModel != null)
          {
            m_viewModel.NodeAdded -= OnViewModelNodeAdded;
            m_viewModel.NodeRemoved -= OnViewModelNodeRemoved;
            m_viewModel.ConnectionAdded -= OnViewModelConnectionAdded;
            m_viewModel.ConnectionRemoved -= OnViewModelConnectionRemoved;
            m_viewModel.PanToNodeEvent -= OnPanToNode;
            m_viewModel.PanToFilteredNodes -= OnPanToFilteredNodes;
            m_viewModel.AutoLayoutRequested -= OnAutoLayoutRequested;
            m_viewModel.GraphWasReset -= OnGraphWasReset;
          }

          // A DataContext that is not an IViewModel leaves m_viewModel null, so nothing is hooked
          // and the layout is not rebound.
          m_viewModel = args.NewValue as IViewModel;

          if (m_viewModel != null)
          {
            m_viewModel.NodeAdded += OnViewModelNodeAdded;
            m_viewModel.NodeRemoved += OnViewModelNodeRemoved;
            m_viewModel.ConnectionAdded += OnViewModelConnectionAdded;
            m_viewModel.ConnectionRemoved += OnViewModelConnectionRemoved;
            m_viewModel.PanToNodeEvent += OnPanToNode;
            m_viewModel.PanToFilteredNodes += OnPanToFilteredNodes;
            m_viewModel.AutoLayoutRequested += OnAutoLayoutRequested;
            m_viewModel.GraphWasReset += OnGraphWasReset;

            // The layout takes its graph and algorithms from the view model's logic core; edge
            // arrows are hidden and vertex dragging is switched on.
            GraphLayout.SetLogicCore((m_viewModel.TheCore));
            GraphLayout.ShowAllEdgesArrows(false);
            GraphLayout.SetVerticesDrag(true, true);
          }
        };
      }

      // Command that stays disabled until CanAlign sees more than one selected network node.
      AlignTop = new RelayCommand(() => AlignSelected(Alignment.Top), CanAlign);

      // Context menu for empty canvas
      m_emptySpaceContextMenu = new ContextMenu();
      m_addDeviceMenuItem = new MenuItem { Header = "Add device..." };
      m_addDeviceMenuItem.Click += OnAddDevice;

      m_emptySpaceContextMenu.Items.Add(m_addDeviceMenuItem);

      // VertexSelected is used as the press and VertexMouseUp as the release; together they decide
      // between select, toggle and drag and bracket the position tracker.
      GraphLayout.VertexSelected += OnVertexSelected;
      GraphLayout.VertexMouseUp += OnVertexMouseUp;

      ZoomControl.AreaSelected += OnAreaSelected;
      // Preview events tunnel down from the ZoomControl before its children see them, so
      // empty-space right-clicks can be claimed here before anything inside handles them.
      ZoomControl.PreviewMouseRightButtonDown += OnZoomControlPreviewMouseRightButtonDown;
      ZoomControl.PreviewMouseRightButtonUp += OnZoomControlPreviewMouseRightButtonUp;

      if (!ViewModelBase.IsInDesignModeStatic)
      {
        ServiceLocator.Current.GetInstance<IMessenger>().Register<PanToNodesRequestMessage>(this, OnPanToNodesRequestMessage);
        ServiceLocator.Current.GetInstance<IMessenger>().Register<RequestAutoLayoutMessage>(this, OnRequestAutoLayoutMessage);
      }
    }

    /// <summary>
    /// Rebuilds every control from the view model's graph. Vertices are added before edges because
    /// AddEdgeControl looks up both endpoint controls in VertexList; EndInit sits in finally so the
    /// layout leaves init mode even if a control fails to build.
    /// </summary>
    private void OnGraphWasReset()
    {
      GraphLayout.BeginInit();
      try
      {
        GraphLayout.ClearLayout(true, false, false);

        foreach (var vertexViewModel in m_viewModel.Graph.Vertices)
        {
          AddVertexControl(vertexViewModel);
        }

        foreach (var edgeviewModel in m_viewModel.Graph.Edges)
        {
          AddEdgeControl(edgeviewModel);
        }
      }
      finally
      {
        GraphLayout.EndInit();
      }
    }

    /// <summary>
    /// Creates the control through the layout's factory and places it at the node's stored
    /// position. It also subscribes in both directions so dragging updates the view model and model
    /// changes move the control; OnViewModelNodeRemoved undoes both subscriptions.
    /// </summary>
    private void AddVertexControl(INetworkNodeViewModel node)
    {
      var vertexControl = GraphLayout.ControlFactory.CreateVertexControl(node);
      GraphLayout.AddVertex(node, vertexControl, false);
      vertexControl.SetPosition(node.Position, true);
      vertexControl.PositionChanged += OnVertexControlPositionChanged;
      node.PositionChanged += OnViewModelPositionChanged;
    }

    private void OnViewModelNodeAdded(IViewModel viewModel, INetworkNodeViewModel node)
    {
      AddVertexControl(node);
    }

    /// <summary>
    /// Edges touching the node are removed first, and both position handlers are detached before
    /// the vertex control goes away so neither side keeps a reference to it.
    /// </summary>
    private void OnViewModelNodeRemoved(IViewModel viewModel, INetworkNodeViewModel node)
    {
      RemoveAllEdgesForNode(node);
      var vertexControl = GraphLayout.VertexList[node];
      vertexControl.PositionChanged -= OnVertexControlPositionChanged;
      node.PositionChanged -= OnViewModelPositionChanged;
      GraphLayout.RemoveVertexAndEdges(node, EdgesType.All, true);
      GraphLayout.UpdateAllEdges();
    }

    private void AddEdgeControl(IConnectionViewModel connection)
    {
      // Both endpoints must already be in VertexList, so a connection cannot be shown before its
      // source and target nodes.
      var edgeControl = GraphLayout.ControlFactory.CreateEdgeControl(GraphLayout.VertexList[connection.Source], GraphLayout.VertexList[connection.Target], connection, true, true);
      GraphLayout.AddEdge(connection, edgeControl, false);
    }

    private void RemoveAllEdgesForNode(INetworkNodeViewModel node)
    {
      // Matching is done on the underlying models, not on view model identity. ToList materializes
      // the matches before RemoveEdge changes EdgesList, which would otherwise be modified while
      // being enumerated.
      var edgesToRemove = GraphLayout.EdgesList.Keys.Where(c => c.Model.Source == node.NodeModel || c.Model.Target == node.NodeModel).ToList();
      foreach (var edgeViewModel in edgesToRemove)
      {
        GraphLayout.RemoveEdge(edgeViewModel);
      }
    }

    private void OnViewModelConnectionAdded(IViewModel viewModel, IConnectionViewModel connection)
    {
      AddEdgeControl(connection);
    }

    private void OnViewModelConnectionRemoved(IViewModel viewModel, IConnectionViewModel connection)
    {
      GraphLayout.RemoveEdge(connection);
    }

    private void OnRequestAutoLayoutMessage(RequestAutoLayoutMessage obj)
    {
      OnAutoLayoutRequested();
    }

    private void OnPanToNodesRequestMessage(PanToNodesRequestMessage message)
    {
      // A null node list means every vertex; otherwise vertices are kept when their model appears
      // in the message. With alwaysZoomToNodes set, PanToNodes zooms to fill the whole graph.
      PanToNodes(message.Nodes == null
        ? m_viewModel.Graph.Vertices
        : m_viewModel.Graph.Vertices.Where(nodeVm => message.Nodes.Any(nodeModel => nodeModel == nodeVm.NodeModel)), alwaysZoomToNodes: true);
    }

    private void OnAreaSelected(object sender, AreaSelectedEventArgs args)
    {
      var selectionRectangle = args.Rectangle;
      // A control is selected only when its whole rectangle lies inside the dragged area; partly
      // covered controls and all others are deselected.
      SelectControls(control =>
      {
        var controlRectangle = new Rect(control.GetPosition(), new Size(control.ActualWidth, control.ActualHeight));
        return selectionRectangle.Contains(controlRectangle);
      });
    }

    /// <summary>
    /// Left press on an unselected node selects it, replacing the selection unless multi-select is
    /// on. On an already selected node in single-select mode, the choice is put off until release
    /// so that a drag can move the whole group. With multi-select it toggles the node off. The
    /// tracker then snapshots whatever is selected, treating a null list as empty.
    /// </summary>
    private void OnVertexSelected(object sender, VertexSelectedEventArgs args)
    {
      ISelectionService selectionService = ServiceLocator.Current.GetInstance<ISelectionService>();
      if (args.MouseArgs.LeftButton == MouseButtonState.Pressed)
      {
        if (!IsSelected(args.VertexControl))
        {
          SelectVertexControl(args.VertexControl, !selectionService.MultiSelectEnabled);
        }
        else if (!selectionService.MultiSelectEnabled)
        {
          // we are selecting SINGLE selection
          // we are deciding what to do with position drags
          ObserveDragging(args.VertexControl);
        }
        else
        {
          DeselectControl(args.VertexControl);
        }
        
        // record positions of things already selected (potentially plus the current one)
        m_positionTracker = new VertexPositionTracker(selectionService.SelectedNetworkNodesAsListOf<INetworkNode>() ?? Enumerable.Empty<INetworkNode>());
      }
      else if (args.MouseArgs.RightButton == MouseButtonState.Pressed)
      {
        // Right-click handling takes the service passed in so that it selects with the same
        // multi-select rule.
        HandleRightButtonSelection(args.VertexControl, selectionService);
      }
    }

    private void OnVertexMouseUp(object sender, VertexSelectedEventArgs args)
    {
      // Release after a press that was deferred in single-select mode: if the node never moved,
      // the click collapses the selection to this node. For example, with three nodes selected,
      // clicking one of them without dragging leaves only that one selected.
      if (args.MouseArgs.LeftButton == MouseButtonState.Released && IsObservingDragging(args.VertexControl))
      {
        bool hasMoved = UnobserveDragging(args.VertexControl);
        if (!hasMoved)
        {
          SelectVertexControl(args.VertexControl, true);
        }
      }

      if (args.MouseArgs.LeftButton == MouseButtonState.Released)
      {
        // left mouse button has been released
        // add undo for tracked selected controls (if any)
        if (m_positionTracker != null)
        {
          // Only nodes whose position differs from the snapshot produce deltas, so a plain click
          // registers no move; the tracker is cleared either way.
          var deltas = m_positionTracker.CalculateDifference().ToList();
          if (deltas.Any())
            ServiceLocator.Current.GetInstance<IActionManager>().Register(new MoveAction(GraphLayout, deltas));
          m_positionTracker = null;
        }
      } 
    }

    /// <summary>
    /// A control whose DataContext is not a node view model counts as unselected.
    /// </summary>
    private bool IsSelected(VertexControl vc)
    {
      var nodeViewModel = vc.DataContext as INetworkNodeViewModel;
      return nodeViewModel != null && nodeViewModel.IsSelected;
    }

    // enocde drag in progress...
    VertexControl m_draggedControl;
    /// <summary>
    /// m_draggedControl is set only between ObserveDragging and UnobserveDragging; the flag turns
    /// true on any position change of that control in between.
    /// </summary>
    bool m_hasObservedDragging;

    private void ObserveDragging(VertexControl vertexControl)
    {
      m_draggedControl = vertexControl;
      m_hasObservedDragging = false;
      m_draggedControl.PositionChanged += OnVertexPositionChanged;
    }

    private void OnVertexPositionChanged(object sender, VertexPositionEventArgs args)
    {
      m_hasObservedDragging = true;
    }

    private bool IsObservingDragging(VertexControl vertexControl)
    {
      return m_draggedControl == vertexControl;
    }

    /// <summary>
    /// Callers check IsObservingDragging first, so m_draggedControl is set here. Returns whether
    /// any movement happened while it was observed.
    /// </summary>
    private bool UnobserveDragging(VertexControl vertexControl)
    {
      m_draggedControl.PositionChanged -= OnVertexPositionChanged;
      m_draggedControl = null;
      return m_hasObservedDragging;
    }

    /// <summary>
    /// An already selected node keeps the current selection, so the menu opens over the existing
    /// group. An open menu is closed first because setting IsOpen to true while it is already true
    /// changes nothing.
    /// </summary>
    private void HandleRightButtonSelection(VertexControl clickedVertexControl, ISelectionService selectionService)
    {
      var nodeViewModel = (INetworkNodeViewModel)clickedVertexControl.DataContext;
      if (!nodeViewModel.IsSelected)
      {
        SelectVertexControl(clickedVertexControl, !selectionService.MultiSelectEnabled);
      }

      if (clickedVertexControl.ContextMenu != null)
      {
        if (clickedVertexControl.ContextMenu.IsOpen)
          clickedVertexControl.ContextMenu.IsOpen = false;
        clickedVertexControl.ContextMenu.IsOpen = true;
      }

    }

    /// <summary>
    /// Every vertex control ends up either selected or deselected; none is left in its previous
    /// state.
    /// </summary>
    private void SelectControls(Func<VertexControl, bool> predicate)
    {
      foreach (var control in GraphLayout.VertexList.Values)
      {
        if (predicate(control))
          SelectControl(control);
        else
          DeselectControl(control);
      }
    }

    /// <summary>
    /// Adds the Selection tag to this node, then clears any layered-node selection. The loop ends
    /// once RemoveTag has taken each layered node out of SelectedLayeredNodes.
    /// </summary>
    private void SelectControl(VertexControl control)
    {
      var nodeViewModel = (INetworkNodeViewModel)control.DataContext;
      nodeViewModel.NodeModel.GetAttachedObject<DorroZa.ApplicationServices.Tagging.ITagHolder>().AddTag(DorroZa.ApplicationServices.Tagging.CommonTags.Selection);
      ISelectionService service = ServiceLocator.Current.GetInstance<ISelectionService>();
      while (service.SelectedLayeredNodes.Any())
      {
        service.SelectedLayeredNodes.First().GetAttachedObject<DorroZa.ApplicationServices.Tagging.ITagHolder>().RemoveTag(DorroZa.ApplicationServices.Tagging.CommonTags.Selection);
      }
    }

    private void DeselectControl(VertexControl control)
    {
      var nodeViewModel = (INetworkNodeViewModel)control.DataContext;
      nodeViewModel.NodeModel.GetAttachedObject<DorroZa.ApplicationServices.Tagging.ITagHolder>().RemoveTag(DorroZa.ApplicationServices.Tagging.CommonTags.Selection);
    }

    /// <summary>
    /// With replace set, the clicked control is selected and every other control is deselected;
    /// otherwise it is added to the current selection.
    /// </summary>
    private void SelectVertexControl(VertexControl clickedControl, bool replaceCurrentSelection)
    {
      if (replaceCurrentSelection)
        SelectControls((control) => clickedControl == control);
      else
        SelectControl(clickedControl);
    }

    // when you explicitly request the autolayout via the nice button...
    private void OnAutoLayoutRequested()
    {
      // ...we set the layout algorithm...
      if (GraphLayout.LogicCore.DefaultLayoutAlgorithm == LayoutAlgorithmTypeEnum.Tree)
      {
        // For the Tree and Circular defaults an external algorithm is installed, sized from each
        // vertex control's desired size; any other default leaves ExternalLayoutAlgorithm as it
        // was.
        GraphLayout.LogicCore.ExternalLayoutAlgorithm = new SimpleTreeLayoutAlgorithm<INetworkNodeViewModel, IConnectionViewModel, IMutableBidirectionalGraph<INetworkNodeViewModel, IConnectionViewModel>>(
          GraphLayout.LogicCore.Graph,
          null,
          GraphLayout.VertexList.ToDictionary(v => v.Key, v => new GraphX.Measure.Size(v.Value.DesiredSize.Width, v.Value.DesiredSize.Height)),
          new SimpleTreeLayoutParameters());
      }
      else if (GraphLayout.LogicCore.DefaultLayoutAlgorithm == LayoutAlgorithmTypeEnum.Circular)
      {
        GraphLayout.LogicCore.ExternalLayoutAlgorithm = new IPAddressOrderedCircularLayout(
          GraphLayout.LogicCore.Graph,
          null,
          GraphLayout.VertexList.ToDictionary(v => v.Key, v => new GraphX.Measure.Size(v.Value.DesiredSize.Width, v.Value.DesiredSize.Height)),
          new IPAddressOrderedCircularLayoutParameters());
      }

      // take a snapshot of all of the nodes before relaying out
      var previousPositions = GraphLayout.VertexList.ToDictionary(v => v.Key.NodeModel, v => v.Value.GetPosition(false,false));
      // Positions are captured on both sides of the relayout, keyed by node model, so the move can
      // be registered as one action.
      GraphLayout.RelayoutGraph(false);
      var currentPositions = GraphLayout.VertexList.ToDictionary(v => v.Key.NodeModel, v => v.Value.GetPosition(false, false));
      // A delta is built for every node, including ones that did not move, and relies on the
      // vertex set being the same before and after the relayout.
      var actualDeltas = previousPositions.ToDictionary(originalKvp => originalKvp.Key, originalKvp => new Delta(originalKvp.Value, currentPositions[originalKvp.Key]));
      ServiceLocator.Current.GetInstance<IActionManager>().Register(new MoveAction(GraphLayout, actualDeltas));

      // Passing true zooms to fill after the new layout has been measured.
      PanToNodes(m_viewModel.Graph.Vertices, true);
    }

    // guards against loops between vertex control and view model position updates
    private bool m_executingPositionHandler = false;


    /// <summary>
    /// Runs the action unless another guarded action is already running, in which case the nested
    /// call is dropped, not queued. The flag is cleared in finally so an exception cannot leave
    /// both position directions blocked.
    /// </summary>
    private void ExecuteWithLockedPositionHandler(Action a)
    {
      if (m_executingPositionHandler)
        return;

      m_executingPositionHandler = true;
      try
      {
        a();
      }
      finally
      {
        m_executingPositionHandler = false;
      }
    }

    /// <summary>
    /// Control to view model. If setting Position raises the view model's PositionChanged, the
    /// guard drops the call back into OnViewModelPositionChanged, which would move the control
    /// again.
    /// </summary>
    private void OnVertexControlPositionChanged(object sender, VertexPositionEventArgs args)
    {
      ExecuteWithLockedPositionHandler(() =>
                                         {
                                           ((INetworkNodeViewModel) args.VertexControl.Vertex).Position = args.Position;
                                         });
    }

    /// <summary>
    /// View model to control, under the same guard as the opposite direction.
    /// </summary>
    private void OnViewModelPositionChanged(INetworkNodeViewModel nodeViewModel, Point position)
    {
      ExecuteWithLockedPositionHandler(() =>
                                         {
                                           GraphLayout.VertexList[nodeViewModel].SetPosition(position);
                                         });
    }

    private void OnPanToFilteredNodes(IEnumerable<INetworkNodeViewModel> visibleNodeViewModels)
    {      
      PanToNodes(visibleNodeViewModels, false);
    }

    private Rect? GetBoundingBoxForVertexControls(IEnumerable<INetworkNodeViewModel> visibleNodeViewModels)
    {
      // Nodes are matched by ID, and ToDictionary throws if two of the given view models share an
      // ID. The fold starts from null, so no matching control yields null; for example (0,0,10,10)
      // and (20,5,10,10) combine to (0,0,30,15).
      var dictionaryOfVisibleNodeViewModels = visibleNodeViewModels.ToDictionary(vm => ((IIdentifiableGraphDataObject)vm).ID, vm => vm);
      return GraphLayout
        .VertexList
        .Where(vc => dictionaryOfVisibleNodeViewModels.ContainsKey(vc.Key.ID))
        .Select(vc => new { vc, vcSize = new Size(vc.Value.ActualWidth, vc.Value.ActualHeight) })
        .Select(a => new { a, point = a.vc.Value.GetPosition(false, false) })
        .Select(a => new Rect(a.point, a.a.vcSize))
        .Aggregate((Rect?)null, (current, rectangle) => current == null ? rectangle : Rect.Union(current.Value, rectangle));
    }

    /// <summary>
    /// True whenever x1 is below x2, and also when it exceeds x2 by less than 0.0001; for example
    /// 5.00005 against 5 is true, but 5.001 is not.
    /// </summary>
    private bool LessThanOrEqual(double x1, double x2)
    {
      const double epsilon = 0.0001;
      return x1 - x2 < epsilon;
    }

    /// <summary>
    /// Edge-by-edge containment with that tolerance, so a box touching the viewport edge is not
    /// counted as outside because of rounding.
    /// </summary>
    private bool Contains(Rect outer, Rect inner)
    {
      return LessThanOrEqual(outer.X, inner.X) && LessThanOrEqual(outer.Y, inner.Y) && LessThanOrEqual(inner.X + inner.Width, outer.X + outer.Width) && LessThanOrEqual(inner.Y + inner.Height, outer.Y + outer.Height);
    }

    /// <summary>
    /// With alwaysZoomToNodes the layout is measured and zoomed to fill, and the node list is not
    /// used. Otherwise the view moves only when the nodes' box is not already visible: it pans at
    /// the current zoom if the box fits, and zooms to the box if not.
    /// </summary>
    private void PanToNodes(IEnumerable<INetworkNodeViewModel> visibleNodeViewModels, bool alwaysZoomToNodes)
    {
      if (alwaysZoomToNodes)
      {
        GraphLayout.InvalidateMeasure();
        GraphLayout.UpdateLayout();
        ZoomControl.ZoomToFill();
      }
      else
      {
        var boundingBox = GetBoundingBoxForVertexControls(visibleNodeViewModels);

        // No visible control matched, so the view stays where it is.
        if (!boundingBox.HasValue)
          return;

        // Rect.Inflate grows each side by the given amount, so a 200×100 box becomes 240×120 with
        // the same centre.
        var r = boundingBox.Value;
        // inflate by 10% to account for black spot half-outside of nodes
        r.Inflate(r.Width * .1, r.Height * .1);

        var viewport = ZoomControl.Viewport;

        // if the bounding box is contained within the graph already , stay put
        if (Contains(viewport, r))
          return;

        // if the bounding box is smaller than, or equal to, the actual size of the viewport, then zoom to viewport size, centered on target
        if (viewport.Size.Width >= r.Width && viewport.Size.Height >= r.Height)
        {
          // Centres a viewport-sized rectangle on the box so that only panning happens; for
          // example an 800×600 viewport and a box centred at (1000,500) give a target of
          // (600,200,800,600).
          double centerX = r.Left + r.Width / 2;
          double centerY = r.Top + r.Height / 2;

          var newRect = new Rect(new Point(centerX - viewport.Width / 2, centerY - viewport.Height / 2), viewport.Size);

          ZoomControl.ZoomToContent(newRect, true);
        }
        else
          ZoomControl.ZoomToContent(r, true);
      }
    }

    /// <summary>
    /// Finds the control by ID and centres the viewport on it at the current zoom, using the same
    /// centring arithmetic as PanToNodes; an unknown node leaves the view unchanged.
    /// </summary>
    private void OnPanToNode(INetworkNodeViewModel networkNodeViewModel)
    {
      var vc = GraphLayout
        .VertexList
        .Where(kvp => kvp.Key.ID == networkNodeViewModel.ID)
        .Select(kvp => kvp.Value)
        .FirstOrDefault();

      if (vc == null)
        return;

      var r = new Rect(vc.GetPosition(false, false), new Size(vc.ActualWidth, vc.ActualHeight));
      var viewport = ZoomControl.Viewport;
      double centerX = r.Left + r.Width / 2;
      double centerY = r.Top + r.Height / 2;
      var newRect = new Rect(new Point(centerX - viewport.Width / 2, centerY - viewport.Height / 2), viewport.Size);
      ZoomControl.ZoomToContent(newRect, true);
    }

    public bool IsLayoutLocked
    {
      get { return (bool)GetValue(IsLayoutLockedProperty); }
      set { SetValue(IsLayoutLockedProperty, value); }
    }

    /// <summary>
    /// Read from DataContext on each access; null when DataContext is not an IViewModel or it has
    /// no AddDevice command.
    /// </summary>
    private ICommand AddDeviceCommand
    {
      get { var targetVm = DataContext as IViewModel; return targetVm?.AddDevice; }
    }

    /// <summary>
    /// Locking turns dragging off and unlocking turns it on, but only when the zoom content is a
    /// TopologyGraphLayout.
    /// </summary>
    private void OnIsLayoutLockedChanged()
    {
      var topologyGraphLayout = ZoomControl.Content as TopologyGraphLayout;
      topologyGraphLayout?.SetVerticesDrag(!IsLayoutLocked, !IsLayoutLocked);
    }

    /// <summary>
    /// The press is marked handled too, so routed handling stops here and the ZoomControl and its
    /// children do not act on this right-click.
    /// </summary>
    protected void OnZoomControlPreviewMouseRightButtonDown(object sender, MouseButtonEventArgs e)
    {
      if (!IsRelatedToEmptySpace(e))
        return;

      e.Handled = true;
    }

    /// <summary>
    /// The menu is opened on release, after the matching press was claimed above.
    /// </summary>
    protected void OnZoomControlPreviewMouseRightButtonUp(object sender, MouseButtonEventArgs e)
    {
      if (!IsRelatedToEmptySpace(e))
        return;

      e.Handled = true;
      ShowEmptySpaceContextMenu(e);
    }

    /// <summary>
    /// True only when the zoom content is a graph area, the pointer is over that area or something
    /// containing one, and a hit test inside the graph area itself finds nothing, meaning no vertex
    /// or edge is under the pointer.
    /// </summary>
    private bool IsRelatedToEmptySpace(MouseButtonEventArgs e)
    {
      var graphArea = ZoomControl.Content as GraphAreaBase;
      if (graphArea == null)
      {
        return false;
      }

      var hitTestResult = InputHitTest(e.GetPosition(this)) as DependencyObject;

      if (!IsGraphArea(hitTestResult))
      {
        return false;
      }

      var hitTest = graphArea.InputHitTest(e.GetPosition(graphArea));
      if (hitTest != null)
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// Null is never a graph area; otherwise the object must be a GraphAreaBase or
    /// UIHelper.FindChild must find one for it.
    /// </summary>
    private bool IsGraphArea(DependencyObject dependencyObject)
    {
      if (dependencyObject == null)
        return false;

      // Can it be the GraphArea itself?
      if (dependencyObject is GraphAreaBase)
        return true;

      var childOfTheGraphArea = UIHelper.FindChild<GraphAreaBase>(dependencyObject);
      return childOfTheGraphArea != null;
    }

    private Point GetGraphCoordinates(MouseButtonEventArgs e)
    {
      // Maps a zero-size rectangle at the pointer into content space and keeps its corner, giving
      // the click point in graph coordinates.
      return ZoomControl.ToContentRectangle(new Rect(e.GetPosition(this), new Size())).TopLeft;
    }

    private void ShowEmptySpaceContextMenu(MouseButtonEventArgs e)
    {
      var positionInGraphCoordinates = GetGraphCoordinates(e);
      // Enabled state reflects CanExecute when the menu opens, and the click point is stored for
      // OnAddDevice.
      m_addDeviceMenuItem.IsEnabled = AddDeviceCommand != null && AddDeviceCommand.CanExecute(null);
      m_addDevicePoint = positionInGraphCoordinates;
      m_emptySpaceContextMenu.IsOpen = true;
    }

    /// <summary>
    /// Opens one popup at a time. The first callback runs the add command with the chosen device
    /// and clears the field; the second only clears it. A later "Add device..." while the popup is
    /// open just moves its target location to the new click point.
    /// </summary>
    private void OnAddDevice(object sender, RoutedEventArgs e)
    {
      if (m_currentAddDevicePopupControl == null)
      {
        m_currentAddDevicePopupControl = new AddDevicePopupControl(device =>
          {
            if (AddDeviceCommand != null)
            {
              AddDeviceCommand.Execute(device);
              m_currentAddDevicePopupControl = null;
            }
          }, () => m_currentAddDevicePopupControl = null)
        {
          Owner = Application.Current.MainWindow,
          WindowStartupLocation = WindowStartupLocation.CenterOwner,
        };
        m_currentAddDevicePopupControl.Show();
      }

      // Always update device location
      m_currentAddDevicePopupControl.DeviceLocation = m_addDevicePoint;
    }

    /// <summary>
    /// Resolved from the service locator on first use and reused afterwards.
    /// </summary>
    private ISelectionService SelectionService
    {
      get { return m_selectionService ?? (m_selectionService = ServiceLocator.Current.GetInstance<ISelectionService>()); }
    }

    public ICommand AlignTop
    {
      get { return (ICommand)GetValue(AlignTopProperty); }
      private set { SetValue(AlignTopPropertyKey, value); }
    }

    /// <summary>
    /// Each read builds a new RelayCommand with the same CanAlign rule.
    /// </summary>
    public ICommand AlignBottom
    {
      get { return new RelayCommand(() => AlignSelected(Alignment.Bottom), CanAlign); }
    }

    public ICommand AlignLeft
    {
      get { return new RelayCommand(() => AlignSelected(Alignment.Left), CanAlign); }
    }

    public ICommand AlignRight
    {
      get { return new RelayCommand(() => AlignSelected(Alignment.Right), CanAlign); }
    }

    private enum Alignment
    {
      Top, Bottom, Left, Right
    }

    /// <summary>
    /// Aligns every selected control to one edge of their joint bounding box and registers the old
    /// and new position of each as one move. For example, with Top, nodes at y 50 and 120 both end
    /// at y 50.
    /// </summary>
    private void AlignSelected(Alignment alignment)
    {
      var selectedControls = GraphLayout.VertexList.Where(v => v.Key.IsSelected).Select(v => v.Value).ToList();
      var boundingRectangle = CalculateBoundingRectangle(selectedControls);

      var selectionMemento = new Dictionary<INetworkNode, Delta>();
      foreach (var vc in selectedControls)
      {
        var oldPos = vc.GetPosition(false, false);
        Align(boundingRectangle, vc, alignment);
        var newPos = vc.GetPosition(false, false);
        selectionMemento.Add(((INetworkNodeViewModel)vc.DataContext).NodeModel, new Delta(oldPos, newPos));
      }
      ServiceLocator.Current.GetInstance<IActionManager>().Register(new MoveAction(GraphLayout, selectionMemento));
    }

    /// <summary>
    /// Bottom and Right subtract the control's size so its far edge meets the box edge; for example
    /// a box bottom of 300 and a height of 40 give y 260. The other coordinate is kept.
    /// </summary>
    private void Align(Rect boundingRectangle, VertexControl vc, Alignment alignment)
    {
      var originalPosition = vc.GetPosition(false, false);
      Point newPosition;
      switch (alignment)
      {
        case Alignment.Top:
          newPosition = new Point(originalPosition.X, boundingRectangle.Top);
          break;
        case Alignment.Bottom:
          newPosition = new Point(originalPosition.X, boundingRectangle.Bottom - vc.ActualHeight);
          break;
        case Alignment.Left:
          newPosition = new Point(boundingRectangle.Left, originalPosition.Y);
          break;
        case Alignment.Right:
          newPosition = new Point(boundingRectangle.Right - vc.ActualWidth, originalPosition.Y);
          break;
        default:
          return;
      }
      vc.SetPosition(newPosition);
    }

    /// <summary>
    /// Alignment needs at least two selected nodes to have anything to line up.
    /// </summary>
    private bool CanAlign()
    {
      var vertices = SelectionService.SelectedNetworkNodesAsArrayOf<INetworkNode>();
      return vertices.Length > 1;
    }

    /// <summary>
    /// Distribution needs three or more nodes because the outermost two stay fixed and only nodes
    /// between them move.
    /// </summary>
    private bool CanDistribute()
    {
      var vertices = SelectionService.SelectedNetworkNodesAsArrayOf<INetworkNode>();
      return vertices.Length > 2;
    }

    /// <summary>
    /// Starts from opposite extremes so the first control sets all four edges, then widens to each
    /// control's top-left and its top-left plus actual size.
    /// </summary>
    private Rect CalculateBoundingRectangle(IEnumerable<VertexControl> vertices)
    {
      double right = double.MinValue;
      double left = double.MaxValue;
      double bottom = double.MinValue;
      double top = double.MaxValue;

      foreach (var vc in vertices)
      {
        var position = vc.GetPosition(false, false);
        if (position.X < left)
          left = position.X;

        if (position.Y < top)
          top = position.Y;

        if (position.X + vc.ActualWidth > right)
          right = position.X + vc.ActualWidth;

        if (position.Y + vc.ActualHeight > bottom)
          bottom = position.Y + vc.ActualHeight;
      }

      return new Rect(left, top, right - left, bottom - top);
    }

    public ICommand DistributeVertically
    {
      get { return new RelayCommand(DoDistributeVertically, CanDistribute); }
    }

    public ICommand DistributeHorizontally
    {
      get { return new RelayCommand(DoDistributeHorizontally, CanDistribute); }
    }

    /// <summary>
    /// Sorts by top, keeps the first and last controls fixed and spaces the centres of the rest
    /// evenly between the end centres. For example, heights of 20 and tops of 0, 30 and 100 give
    /// centres 10 to 110, a span of 100 and a step of 50, so the middle control moves to top 50.
    /// Only moved controls are recorded.
    /// </summary>
    private void DoDistributeVertically()
    {
      var controls = GraphLayout.VertexList.Where(v => v.Key.IsSelected).Select(v => v.Value).OrderBy(vc => vc.GetPosition(false, false).Y).ToArray();

      var firstControl = controls.First();
      var lastControl = controls.Last();

      double firstTop = firstControl.GetPosition(false, false).Y;
      double lastBottom = lastControl.GetPosition(false, false).Y + lastControl.ActualHeight;
      // Bottom of the last minus top of the first, less both half-heights, equals the distance
      // between the two end centres.
      double totalSpan = lastBottom - firstTop - firstControl.ActualHeight / 2 - lastControl.ActualHeight / 2;
      double step = totalSpan / (controls.Length - 1);
      var previousPosition = firstControl.GetPosition(false, false);
      previousPosition.Y += firstControl.ActualHeight / 2;

      var selectionMemento = new Dictionary<INetworkNode, Delta>();
      for (int i = 1; i < controls.Length - 1; ++i)
      {
        var originalPosition = controls[i].GetPosition(false, false);
        var newPosition = originalPosition;
        newPosition.Y = previousPosition.Y + i * step - controls[i].ActualHeight / 2;
        controls[i].SetPosition(newPosition);
        selectionMemento.Add(((INetworkNodeViewModel)controls[i].DataContext).NodeModel, new Delta(originalPosition, newPosition));
      }
      ServiceLocator.Current.GetInstance<IActionManager>().Register(new MoveAction(GraphLayout, selectionMemento));
    }

    /// <summary>
    /// Same scheme as vertical distribution along X: sorted by left, end controls fixed, middle
    /// centres spaced evenly by width.
    /// </summary>
    private void DoDistributeHorizontally()
    {
      var controls = GraphLayout.VertexList.Where(v => v.Key.IsSelected).Select(v => v.Value).OrderBy(vc => vc.GetPosition(false, false).X).ToArray();

      var firstControl = controls.First();
      var lastControl = controls.Last();

      double firstLeft = firstControl.GetPosition(false, false).X;
      double lastRight = lastControl.GetPosition(false, false).X + lastControl.ActualWidth;
      double totalSpan = lastRight - firstLeft - firstControl.ActualWidth / 2 - lastControl.ActualWidth / 2;
      double step = totalSpan / (controls.Length - 1);
      var previousPosition = firstControl.GetPosition(false, false);
      previousPosition.X += firstControl.ActualWidth / 2;

      var selectionMemento = new Dictionary<INetworkNode, Delta>();
      for (int i = 1; i < controls.Length - 1; ++i)
      {
        var originalPosition = controls[i].GetPosition(false, false);
        var newPosition = originalPosition;
        newPosition.X = previousPosition.X + i * step - controls[i].ActualWidth / 2;
        controls[i].SetPosition(newPosition);
        selectionMemento.Add(((INetworkNodeViewModel)controls[i].DataContext).NodeModel, new Delta(originalPosition, newPosition));
      }
      ServiceLocator.Current.GetInstance<IActionManager>().Register(new MoveAction(GraphLayout, selectionMemento));
    }

    /// <summary>
    /// Holds node positions at the start of a press, keyed by node, so a duplicate node in the
    /// input would make ToDictionary throw. CalculateDifference is lazy and compares each stored
    /// point exactly with the node's current Position, yielding a delta only for nodes that moved.
    /// </summary>
    private class VertexPositionTracker
    {
      private readonly IDictionary<INetworkNode, Point> m_initialPositions;

      public VertexPositionTracker(IEnumerable<INetworkNode> nodes)
      {
        this.m_initialPositions = nodes.ToDictionary(n => n, n => n.Position);
      }

      public IEnumerable<KeyValuePair<INetworkNode, Delta>> CalculateDifference()
      {
        return (from kvp in this.m_initialPositions
                select new { kvp, node = kvp.Key })
               .Where(a => a.kvp.Value != a.node.Position)
               .Select(a => new KeyValuePair<INetworkNode, Delta>(a.kvp.Key, new Delta(a.kvp.Value, a.node.Position)));
      }
    }
  }
}
