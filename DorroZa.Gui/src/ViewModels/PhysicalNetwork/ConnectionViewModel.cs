/*
 * Abstract edge view model for the network graph. It ties a connection model to its source and
 * target node view models and keeps the routing data that GraphX works with. Weight and
 * RoutingPoints are stored on an internal EdgeBase built from the same endpoints, while the
 * connection-point ids, ReversePath and SkipProcessing live in fields here. Each of these setters
 * raises PropertyChanged only when the value differs. Visible is re-raised whenever either
 * endpoint reports any property change. Subclasses supply ConnDesc.
 */
using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Threading;
using GraphX.Measure;
using GraphX.PCL.Common.Enums;
using QuikGraph;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.PhysicalNetwork
{
  public abstract class ConnectionViewModel : WeViewModelBase, IConnectionViewModel
  {
    private readonly INetworkNodeViewModel m_source;
    private readonly INetworkNodeViewModel m_target;
    private readonly NetworkNodeViewModelEdgeBase m_edgeBase;
    /// <summary>
    /// Shared by all edges in the process and incremented atomically, so edges built on different
    /// threads still get distinct ids, starting at 1.
    /// </summary>
    private static long s_nextEdgeIdForGraphX;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private long _id;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private ProcessingOptionEnum _skipProcessing;
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private bool _reversePath;

    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int? _sourceConnectionPointId = new int?();
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private int? _targetConnectionPointId = new int?();

    protected ConnectionViewModel(IConnection connection, INetworkNodeViewModel source, INetworkNodeViewModel target)
    {
      if (connection == null) throw new ArgumentNullException("connection");
      if (source == null) throw new ArgumentNullException("source");
      if (target == null) throw new ArgumentNullException("target");

      m_source = source;
      m_target = target;

      Model = connection;

      // Created with a default weight of 1.0, which Weight reports until it is set.
      m_edgeBase = new NetworkNodeViewModelEdgeBase(source, target);

      // Visible is derived from the endpoints' IsFilterHidden flags and has no field of its own,
      // so any change on either endpoint re-raises it.
      source.PropertyChanged += (sender, args) => RaisePropertyChanged(() => Visible);
      target.PropertyChanged += (sender, args) => RaisePropertyChanged(() => Visible);

      // Assigned through the ID setter, so the new id is announced like any other change.
      ID = Interlocked.Increment(ref s_nextEdgeIdForGraphX);
    }

    public IConnection Model { get; }

    /// <summary>
    /// True only when neither endpoint is hidden by the filter; hiding either node hides the edge.
    /// </summary>
    public bool Visible => !m_source.IsFilterHidden && !m_target.IsFilterHidden;

    public INetworkNodeViewModel Source
    {
      get
      {
        return m_source;
      }
      set
      {
        if (object.Equals(Source, value))
          return;
        this.RaisePropertyChanged("Source");
      }
    }

    public INetworkNodeViewModel Target
    {
      get
      {
        return m_target;
      }
      set
      {
        if (object.Equals(Target, value))
          return;
        this.RaisePropertyChanged("Target");
      }
    }

    public long ID
    {
      get
      {
        return this._id;
      }
      set
      {
        if (this._id == value)
          return;
        this._id = value;
        this.RaisePropertyChanged("ID");
      }
    }

    public ProcessingOptionEnum SkipProcessing
    {
      set
      {
        if (this._skipProcessing == value)
          return;
        this._skipProcessing = value;
        this.RaisePropertyChanged("SkipProcessing");
      }
      get
      {
        return this._skipProcessing;
      }
    }

    /// <summary>
    /// Delegated to the internal edge base, which was built from the same source and target as this
    /// view model.
    /// </summary>
    public bool IsSelfLoop => m_edgeBase.IsSelfLoop;

    public abstract string ConnDesc { get; }

    public int? SourceConnectionPointId
    {
      set
      {
        // Nullable equality treats two nulls as equal, so setting null again raises nothing.
        if (this._sourceConnectionPointId.Equals(value))
          return;
        this._sourceConnectionPointId = value;
        this.RaisePropertyChanged("SourceConnectionPointId");
      }
      get
      {
        return this._sourceConnectionPointId;
      }
    }

    public int? TargetConnectionPointId
    {
      set
      {
        if (this._targetConnectionPointId.Equals(value))
          return;
        this._targetConnectionPointId = value;
        this.RaisePropertyChanged("TargetConnectionPointId");
      }
      get
      {
        return this._targetConnectionPointId;
      }
    }

    /// <summary>
    ///             Indicates whether this edge should be processed for routing in reverse order - !!! Do not change manually, this property is needed for internal lib purposes only !!!
    /// </summary>
    public bool ReversePath
    {
      set
      {
        if (this._reversePath == value)
          return;
        this._reversePath = value;
        this.RaisePropertyChanged("ReversePath");
      }
      get
      {
        return this._reversePath;
      }
    }

    /// <summary>
    /// Value that will be used during calculcation of graph shortest 
    /// path actions (<see cref="M:QuickGraph.Algorithms.ShortestPath.IDistanceRecorderAlgorithm`2.Distances"/>, <see cref="M:QuickGraph.Algorithms.ShortestPath.IDistanceRecorderAlgorithm`2.SetPredecessors"/>, <see cref="M:QuickGraph.Algorithms.Observers.IVertexDistanceRecorderObserver`2.GetDistance(`1)"/>,
    /// <see cref="M:QuickGraph.Algorithms.Observers.IVertexDistanceRecorderObserver`2.GetPredecessors"/>).
    /// </summary>
    public double Weight
    {
      get
      {
        return m_edgeBase.Weight;
      }
      set
      {
        // Exact double comparison: any different value, however small the difference, is written
        // and announced.
        if (Weight == value)
          return;
        m_edgeBase.Weight = value;
        this.RaisePropertyChanged("Weight");
      }
    }

    /// <summary>
    /// Last calculated Bezier routing points points for this edge.
    /// </summary>
    public Point[] RoutingPoints
    {
      get
      {
        return m_edgeBase.RoutingPoints;
      }
      set
      {
        // Arrays compare by reference here. Assigning a new array with the same points still
        // stores it and raises a notification, while reassigning the same array does not.
        if (object.Equals(RoutingPoints, value))
          return;
        m_edgeBase.RoutingPoints = value;
        this.RaisePropertyChanged("RoutingPoints");
      }
    }
  }
}
