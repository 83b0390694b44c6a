/*
 * Shows the current layer of the logical network in a GraphX graph area and keeps the vertex and
 * edge controls in step with the layer view model's node and connection events. Node positions are
 * copied both ways between the controls and the view models, with a reentrancy flag that stops
 * each update from echoing back. Selection is kept as a Selection tag on the node models and their
 * device models, and it is driven by clicks, area selection and a click-versus-drag check. When
 * the layer changes, the old layer's bounding box is stored as its viewport before its controls
 * are cleared. The new layer's viewport is then restored or derived.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;
using GalaSoft.MvvmLight;
using GraphX.Controls;
using GraphX.Controls.Models;
using GraphX.PCL.Common.Enums;
using Microsoft.Practices.ServiceLocation;
using DorroZa.ApplicationServices;
using DorroZa.ApplicationServices.Tagging;
using DorroZa.Common;
using DorroZa.Gui.ViewModels.LogicalNetwork;
using DorroZa.Models.LogicalNetwork;
using Point = System.Windows.Point;
using Rectangle = System.Windows.Shapes.Rectangle;

namespace DorroZa.Gui.View.LogicalNetwork
{
    public partial class View
    {
        /// <summary>
        /// The current DataContext as IViewModel, kept so that its layer and CurrentLayerChanged
        /// handler can be unbound when the DataContext changes again.
        /// </summary>
        private IViewModel m_viewModel;
        /// <summary>
        /// True while a position handler runs inside ExecuteWithLockedPositionHandler; nested
        /// position updates are dropped while it is set.
        /// </summary>
        private bool m_executingPositionHandler;
        /// <summary>
        /// Holds the already-selected vertex pressed without multi-select, until mouse up decides
        /// between a click and a drag. It is null when nothing is being observed.
        /// </summary>
        private VertexControl m_draggedControl;
        /// <summary>
        /// Set by OnVertexPositionChanged whenever the observed control moves; reset each time
        /// observation starts.
        /// </summary>
        private bool m_hasObservedDragging;
        public View()
        {
            
            InitializeComponent();
            
            // Don't show graph stuff in design-time - it will crash
            if (!ViewModelBase.IsInDesignModeStatic)
            {
                // The factory set here is the one AddVertexControl and AddEdgeControl use to build
                // every control.
                GraphLayout.ControlFactory = new GraphControlFactory();
                GraphLayout.ShowAllEdgesArrows(false);
                GraphLayout.SetVerticesDrag(true,true);

                // The old view model is released first: its layer's controls are cleared and its
                // viewport saved, and its event is unhooked. The new model's logic core is set
                // before its current layer is bound.
                DataContextChanged += (sender, args) =>
                {
                    if (m_viewModel != null)
                    {
                        if (m_viewModel.CurrentLayer != null)
                            UnbindLayer(m_viewModel.CurrentLayer);
                        m_viewModel.CurrentLayerChanged -= OnCurrentLayerChanged;
                    }

                    // A DataContext that is not an IViewModel leaves m_viewModel null and the
                    // graph empty after the old layer is unbound.
                    m_viewModel = args.NewValue as IViewModel;
                    if (m_viewModel != null)
                    {
                        m_viewModel.CurrentLayerChanged += OnCurrentLayerChanged;
                        GraphLayout.SetLogicCore(m_viewModel.TheCore);
                        if (m_viewModel.CurrentLayer != null)
                            BindLayer(m_viewModel.CurrentLayer);
                    }
                };
            }
            
            // These mouse handlers are attached outside the design-mode check.
            GraphLayout.VertexSelected += OnVertexSelected;
            GraphLayout.VertexMouseUp += OnVertexMouseUp;
            GraphLayout.VertexDoubleClick += OnVertexDoubleClick;
            ZoomControl.AreaSelected += OnAreaSelected;
        }

        /// <summary>
        /// Only a left double-click on a layer node counts. It switches the view to that node's
        /// layer, and the event is marked handled. Clicks on other nodes are ignored.
        /// </summary>
        private void OnVertexDoubleClick(object sender, VertexSelectedEventArgs args)
        {
            if (args.MouseArgs.ChangedButton != MouseButton.Left) return;

            var nodeViewModel = args.VertexControl.DataContext as ILayerNodeViewModel;
            if (nodeViewModel == null) return;

            m_viewModel.ShowLayer(nodeViewModel.Model.Layer);
            args.MouseArgs.Handled = true;
        }

        /// <summary>
        /// Rect.Contains(Rect) needs the vertex's whole bounds inside the dragged rectangle.
        /// Vertices only partly covered are deselected, so the area replaces the previous
        /// selection.
        /// </summary>
        private void OnAreaSelected(object sender, AreaSelectedEventArgs args)
        {
            var selectionRectangle = args.Rectangle;
            SelectControls(control =>
            {
                var vcRectangle = new Rect(control.GetPosition(), new Size(control.ActualWidth, control.ActualHeight));
                return selectionRectangle.Contains(vcRectangle);
            });
        }

        /// <summary>
        /// Checks every vertex control: matches are selected and all others deselected. The result
        /// is exactly the matched set, so a predicate that is always false clears the selection.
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
        /// The Selection tag goes on the node's own model and on each of its device models, so the
        /// devices are marked together with the node.
        /// </summary>
        private void SelectControl(VertexControl control)
        {
            var nodeViewModel = (INodeViewModel)control.DataContext;

            nodeViewModel.Model.GetAttachedObject<ITagHolder>().AddTag(CommonTags.Selection);
            nodeViewModel.Model.GetDeviceModels().ForEach(networkNode => networkNode.GetAttachedObject<ITagHolder>().AddTag(CommonTags.Selection));
        }

        private void DeselectControl(VertexControl control)
        {
            var nodeViewModel = (INodeViewModel)control.DataContext;

            nodeViewModel.Model.GetAttachedObject<ITagHolder>().RemoveTag(CommonTags.Selection);
            nodeViewModel.Model.GetDeviceModels().ForEach(networkNode=>networkNode.GetAttachedObject<ITagHolder>().RemoveTag(CommonTags.Selection));
        }

        /// <summary>
        /// On a left press, an unselected vertex is selected, replacing the selection unless
        /// multi-select is on. A selected vertex without multi-select starts drag observation, and
        /// the decision waits for mouse up. A selected vertex with multi-select is deselected. A
        /// right press goes to HandleRightButtonSelection.
        /// </summary>
        private void OnVertexSelected(object sender, VertexSelectedEventArgs args)
        {
            var selectionService = ServiceLocator.Current.GetInstance<ISelectionService>();
            
            if (args.MouseArgs.LeftButton == MouseButtonState.Pressed)
            {
                if(!IsSelected(args.VertexControl))
                {
                    SelectVertexControl(args.VertexControl, !selectionService.MultiSelectEnabled);
                }
                else if(!selectionService.MultiSelectEnabled)
                {
                    ObserveDragging(args.VertexControl);
                }
                else
                {
                    DeselectControl(args.VertexControl);
                }
            }
            else if(args.MouseArgs.RightButton == MouseButtonState.Pressed)
            {
                HandleRightButtonSelection(args.VertexControl, selectionService);
            }
        }

        /// <summary>
        /// Right-clicking an unselected vertex first selects it, using the same replace-or-add rule
        /// as a left click. The context menu then opens with the view's DataContext, so its
        /// commands see the current selection.
        /// </summary>
        private void HandleRightButtonSelection(VertexControl clickedVertexControl, ISelectionService selectionService)
        {
            var vertexData = (INodeViewModel) clickedVertexControl.DataContext;
            if(!vertexData.IsSelected)
            {
                SelectVertexControl(clickedVertexControl, !selectionService.MultiSelectEnabled);
            }

            if (GraphLayout.ContextMenu != null)
            {
                GraphLayout.ContextMenu.DataContext = DataContext;
                GraphLayout.ContextMenu.IsOpen = true;
            }
        }

        /// <summary>
        /// Starts watching the control's PositionChanged so that OnVertexMouseUp can tell whether
        /// the press became a drag.
        /// </summary>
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
        /// Stop observing dragging state for the given vertex control.
        /// </summary>
        /// <param name="vertexControl">The vertex control whose dragging state should not be observed anymore</param>
        /// <returns>true if the vertex control has been dragged while we were observing it; false otherwise</returns>
        private bool UnobserveDragging(VertexControl vertexControl)
        {
            m_draggedControl.PositionChanged -= OnVertexPositionChanged;
            m_draggedControl = null;
            return m_hasObservedDragging;
        }

        /// <summary>
        /// Acts only on the control being observed. If it was released without moving, the
        /// selection collapses to that vertex. For example, clicking one of three selected vertices
        /// leaves only it selected, while dragging it keeps all three.
        /// </summary>
        private void OnVertexMouseUp(object sender, VertexSelectedEventArgs args)
        {
            if(args.MouseArgs.LeftButton == MouseButtonState.Released && IsObservingDragging(args.VertexControl))
            {
                var hasDragged = UnobserveDragging(args.VertexControl);
                if(!hasDragged)
                {
                    SelectVertexControl(args.VertexControl, true);
                }
            }
        }

        private bool IsSelected(VertexControl vc)
        {
            var vertexViewModel = vc.DataContext as INodeViewModel;
            return vertexViewModel != null && vertexViewModel.IsSelected;
        }


        /// <summary>
        /// With replaceCurrentSelection true, only clickedControl remains selected. With false, it
        /// is added and the rest of the selection is kept.
        /// </summary>
        private void SelectVertexControl(VertexControl clickedControl, bool replaceCurrentSelection)
        {
            if (replaceCurrentSelection)
                SelectControls(control => clickedControl == control);
            else
                // Add newly selected vc to selected container
                SelectControl(clickedControl);

        }

        /// <summary>
        /// When the graph is turned into logical layers the nodes and connections which are relevant for each layer change,
        /// so we need to adjust the graph appropiately.
        /// </summary>
        private void OnCurrentLayerChanged(ILayerViewModel oldLayer, ILayerViewModel newLayer)
        {
            // Unbinding saves the old layer's viewport and clears the graph before the new layer's
            // controls are added. The selection is then cleared, because it may refer to nodes of
            // the old layer.
            if (oldLayer != null)
                UnbindLayer(oldLayer);
            if (newLayer != null)
                BindLayer(newLayer);

            SelectControls(control =>false);
        }

        #region Binding

        /// <summary>
        /// Vertices are added before edges because AddEdgeControl looks up the source and target
        /// controls in VertexList.
        /// </summary>
        private void BindLayer(ILayerViewModel layerViewModel)
        {
            layerViewModel.NodeAdded += OnNodeAdded;
            layerViewModel.NodeRemoved += OnNodeRemoved;
            layerViewModel.ConnectionAdded += OnConnectionAdded;
            layerViewModel.ConnectionRemoved += OnConnectionRemoved;

            foreach (var node in layerViewModel.Nodes)
            {
                AddVertexControl(node);
            }

            foreach (var connection in layerViewModel.Connections)
            {
                AddEdgeControl(connection);
            }

            // A saved viewport is restored if there is one. Otherwise a top-level layer (no
            // Parent) zooms to fill, and a child layer zooms to its vertices' bounding box. A
            // child layer with no vertices leaves the zoom unchanged.
            if (layerViewModel.ViewPort.HasValue)
                ZoomToContent(layerViewModel.ViewPort.Value);
            else
            {
                if (layerViewModel.Model.Parent == null)
                    ZoomControl.ZoomToFill();
                else
                {
                    var boundingBox = GetBoundingBoxForVertexControls();
                    if (boundingBox.HasValue)
                        ZoomToContent(boundingBox.Value);
                }
            }
        }

        private void UnbindLayer(ILayerViewModel layerViewModel)
        {
            // Computed from VertexList, so it must run before the vertices are removed. It is null
            // when the layer has no vertices, so BindLayer then falls back to its default zoom.
            layerViewModel.ViewPort = GetBoundingBoxForVertexControls();
            // As GraphArea has IDisposable semantics we need to make sure to clear out any previous stuff here
            GraphLayout.RemoveAllEdges(true);
            // Clear our any orphaned nodes followed from the above step
            GraphLayout.RemoveAllVertices(true);
            layerViewModel.NodeAdded -= OnNodeAdded;
            layerViewModel.NodeRemoved -= OnNodeRemoved;
            layerViewModel.ConnectionAdded -= OnConnectionAdded;
            layerViewModel.ConnectionRemoved -= OnConnectionRemoved;
        }
        
        /// <summary>
        /// Add the controls for the nodes (and edges) which get added to the current layer to the graph.
        /// Events will be hooked up so that we can react to node and edge changes.
        /// </summary>
        private void AddVertexControl(INodeViewModel node)
        {
            // The control is placed at the model's stored position. It is then wired both ways:
            // control moves update the model, and model moves update the control.
            var vertexControl = GraphLayout.ControlFactory.CreateVertexControl(node);
            GraphLayout.AddVertex(node, vertexControl, false);
            vertexControl.SetPosition(node.Position, true);
            vertexControl.PositionChanged += OnVertexControlPositionChanged;
            node.PositionChanged += OnViewModelPositionChanged;
        }

        private void OnNodeAdded(ILayerViewModel layerViewModel, INodeViewModel nodeViewModel)
        {
            AddVertexControl(nodeViewModel);
        }

        private void OnNodeRemoved(ILayerViewModel layerViewModel, INodeViewModel nodeViewModel)
        {
            // Remove all edges for the node first or there will be 'zombie' edges left inside the graph. Setting these to a new position
            // will fix the problem of showing 'zombie' edges, but will create problems later on when the placeholder
            // edges are actually removed
            RemoveAllEdgesForNode(nodeViewModel);

            // Both position handlers are unhooked before the vertex is removed, so the removed
            // node no longer feeds position updates into this view.
            var vertexControl = GraphLayout.VertexList[nodeViewModel];
            vertexControl.PositionChanged -= OnVertexControlPositionChanged;
            nodeViewModel.PositionChanged -= OnViewModelPositionChanged;
            GraphLayout.RemoveVertexAndEdges(nodeViewModel, EdgesType.All, true, true);
            // The remaining edges are refreshed after the vertex and its edges are gone.
            GraphLayout.UpdateAllEdges(true);
        }

        private void RemoveAllEdgesForNode(INodeViewModel node)
        {
            // ToList takes a snapshot, so edges are not removed from EdgesList while its keys are
            // still being enumerated.
            var allEdgesForNode = GraphLayout.EdgesList.Keys.Where(c => c.Source == node || c.Target == node).ToList();

            foreach (var conn in allEdgesForNode)
            {
                GraphLayout.RemoveEdge(conn, true);
            }
        }

        /// <summary>
        /// Add the controls for the nodes (and edges) which get added to the current layer to the graph.
        /// Events will be hooked up so that we can react to node and edge changes.
        /// </summary>
        private void OnConnectionAdded(ILayerViewModel layerViewModel, IConnectionViewModel connectionViewModel)
        {
            AddEdgeControl(connectionViewModel);
        }

        private void OnConnectionRemoved(ILayerViewModel layerViewModel, IConnectionViewModel connectionViewModel)
        {
            GraphLayout.RemoveEdge(connectionViewModel, true);
        }

        private void AddEdgeControl(IConnectionViewModel connection)
        {
            // Both endpoints must already have vertex controls, since the source and target
            // controls are fetched from VertexList by the connection's Source and Target.
            GraphLayout.AddEdge(connection, GraphLayout.ControlFactory.CreateEdgeControl(GraphLayout.VertexList[connection.Source], GraphLayout.VertexList[connection.Target], connection, true, true, Visibility.Visible), false);
        }

        #endregion

        #region Layout position updates

        /// <summary>
        /// If a handler is already running, the nested call is dropped. For example, dragging a
        /// control sets node.Position, which raises the model's PositionChanged. That handler runs
        /// inside the lock and is skipped, so SetPosition is not pushed back onto the control being
        /// dragged. The finally block clears the flag even if the action throws.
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

        private void OnVertexControlPositionChanged(object sender, VertexPositionEventArgs args)
        {
            ExecuteWithLockedPositionHandler(() =>
                                             {
                                                 // The control's Vertex is the node view model it was
                                                 // created for in AddVertexControl.
                                                 var node = (INodeViewModel) args.VertexControl.Vertex;
                                                 node.Position = args.Position;
                                             });
        }

        private void OnViewModelPositionChanged(INodeViewModel nodeViewModel, Point position)
        {
            ExecuteWithLockedPositionHandler(
                () =>
                {
                    // The ContainsKey check skips nodes that have no control in the current graph.
                    if (GraphLayout.VertexList.ContainsKey(nodeViewModel))
                        GraphLayout.VertexList[nodeViewModel].SetPosition(position, true);
                });
        }

        /// <summary>
        /// Returns the union of every vertex control's position and actual size, or null when there
        /// are none. For example, rectangles at (0,0) 10x10 and (20,5) 10x10 give (0,0) 30x15.
        /// </summary>
        private Rect? GetBoundingBoxForVertexControls()
        {
            return GraphLayout.VertexList
                              .Select(vc => new { vc, vcSize = new Size(vc.Value.ActualWidth, vc.Value.ActualHeight)})
                              .Select(a => new {a, point = a.vc.Value.GetPosition()})
                              .Select(a => new Rect(a.point, a.a.vcSize))
                              .Aggregate(default(Rect?), (current, rectangle) => current == null ? rectangle : Rect.Union(current.Value, rectangle));
        }

        #endregion

        #region Viewport manipulation

        /// <summary>
        /// Tolerance for comparing viewport and content edges, so rounding differences do not count
        /// as overflow.
        /// </summary>
        private const double Epsilon = 0.0001;

        /// <summary>
        /// Checks if the first argument is less than or equal to the second argument, within a small tolerance
        /// </summary>
        private bool LessThanOrEqual(double x1, double x2)
        {
            // True when x1 is at most x2, or exceeds it by less than 0.0001.
            return x1 - x2 < Epsilon;
        }

        /// <summary>
        /// Checks if the first argument completele contains the second argument
        /// </summary>
        private bool Contains(Rect outer, Rect inner)
        {
            // Compares the left and top edges, then the right and bottom edges, so the inner
            // rectangle counts as contained when it lies within the outer one on every side,
            // allowing for the tolerance.
            return LessThanOrEqual(outer.X, inner.X) &&
                   LessThanOrEqual(outer.Y, inner.Y) &&
                   LessThanOrEqual(inner.X + inner.Width, outer.X + outer.Width) &&
                   LessThanOrEqual(inner.Y + inner.Height, outer.Y + outer.Height);
        }

        private void ZoomToContent(Rect rect)
        {
            // Give some padding
            var inner = rect;
            // Inflate grows each side by 10%, so the total size grows by 20%. For example, 100x50
            // at (0,0) becomes 120x60 at (-10,-5).
            inner.Inflate(inner.Width*0.1,inner.Height*0.1);
            
            var viewportBounds = ZoomControl.Viewport;
            // Content that is already fully visible leaves the viewport untouched.
            if (Contains(viewportBounds, inner))
                return;

            
            if (viewportBounds.Size.Width >= inner.Width && viewportBounds.Size.Height >= inner.Height)
            {
                // Only center the viewport on the contents, don't make the viewport smaller as the result would be confusingly tiny
                var x = inner.Left + inner.Width/2;
                var y = inner.Top + inner.Height/2;
            
                // Keeps the viewport size and centres it on the content. For example, a 400x300
                // viewport and a content centre of (60,25) give a new origin of (-140,-125).
                var newViewport = new Rect(new Point(x - viewportBounds.Width/2, y - viewportBounds.Height/2), viewportBounds.Size);
                ZoomControl.ZoomToContent(newViewport, animate: true);
                return;
            }
            
            // Reached when the padded content is wider or taller than the viewport. In that case
            // it zooms out so the whole content fits.
            ZoomControl.ZoomToContent(inner, animate: true);
        }

        #endregion
    }
}
