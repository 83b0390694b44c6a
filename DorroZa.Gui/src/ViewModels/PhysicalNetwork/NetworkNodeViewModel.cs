/*
 * Wraps a physical network node for the graph view. Position and selection are stored on the model
 * and its tag holder, while the filter flags are worked out on each read from the filtering
 * service's current expression and mode. The constructor hooks four notifications: command
 * completion, filter expression, filter mode and tag changes. Dispose unhooks the same four, so it
 * must run before an instance is dropped, or the services keep calling into it.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Windows;
using GraphX.PCL.Common.Enums;
using GraphX.PCL.Common.Interfaces;
using DorroZa.ApplicationServices.Filtering;
using DorroZa.ApplicationServices.Tagging;
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.PhysicalNetwork
{
	public abstract class NetworkNodeViewModel : WeViewModelBase, INetworkNodeViewModel, INodeIconListSource
	{
		private readonly IFilteringModeService m_filterModeService;
		private readonly INetworkNode m_model;
		private readonly ICommandRunnerService m_commandRunnerService;
		public abstract string IconText { get; }
		public ObservableCollection< NodeIconType > Icons { get; } = new ObservableCollection< NodeIconType >();
		private readonly IViewModel m_viewModel;

		private static long s_nextVertexIdForGraphX;

		/// <summary>
		/// Ctor
		/// </summary>
		/// <param name="viewModel"></param>
		/// <param name="node"></param>
		/// <param name="filterModeService"></param>
		/// <param name="commandRunnerService"></param>
		protected NetworkNodeViewModel(IViewModel viewModel, INetworkNode node, IFilteringModeService filterModeService, ICommandRunnerService commandRunnerService )
		{
			if ( viewModel == null )
				throw new ArgumentNullException( nameof( viewModel ) );

			if ( node == null )
				throw new ArgumentNullException( nameof( node ) );

			if ( filterModeService == null )
				throw new ArgumentNullException( nameof( filterModeService ) );

			if ( commandRunnerService == null )
				throw new ArgumentNullException( nameof( commandRunnerService ) );

			m_filterModeService = filterModeService;
			m_commandRunnerService = commandRunnerService;

			m_model = node;
			m_commandRunnerService.RegisterCommandCompletedEvent( m_model, OnRunCommandCompleted );
			m_viewModel = viewModel;
			// Paired with the removals in Dispose, like the command runner registration above.
			filterModeService.CurrentFilterExpressionChanged += OnCurrentFilterExpressionChanged;
			filterModeService.CurrentModeChanged += OnCurrentFilterModeChanged;

			// The counter is static and shared by every instance, and Interlocked keeps the IDs
			// unique even when nodes are built on different threads; the first instance gets 1.
			ID = Interlocked.Increment( ref s_nextVertexIdForGraphX );

			// Dispose removes this handler by fetching the tag holder from the model again in the
			// same way.
			node.GetAttachedObject<ITagHolder>().TagChanged += OnTagChanged;
		}

		/// <summary>
		/// Re-raises the three filter flags and HasHiddenNeighbor, then brings the HiddenNeighbours
		/// icon into line with the new HasHiddenNeighbor value.
		/// </summary>
		private void OnCurrentFilterExpressionChanged( IFilterExpression expression )
		{
			RaisePropertyChanged( () => HasHiddenNeighbor );
			RaisePropertyChanged( () => IsFilterHighlighted );
			RaisePropertyChanged( () => IsFilterHidden );
			RaisePropertyChanged( () => IsFilterDimmed );
			ModifyIcon(NodeIconType.HiddenNeighbours, HasHiddenNeighbor );
		}

		/// <summary>
		/// A mode switch decides which filter flag can be true, so every binding is refreshed.
		/// Icons is a collection rather than a computed property, so it still needs its own update.
		/// </summary>
		private void OnCurrentFilterModeChanged( FilteringMode mode )
		{
			RaiseAllPropertiesChanged();
			ModifyIcon( NodeIconType.HiddenNeighbours, HasHiddenNeighbor );
		}

		/// <summary>
		/// Called when tags are changed 
		/// </summary>
		/// <param name="tagHolder"></param>
		/// <param name="tag"></param>
		/// <param name="tagAdded"></param>
		protected virtual void OnTagChanged(ITagHolder tagHolder, ITag tag, bool tagAdded)
		{
			// note, we subscribe </b>only</b> to the change of the selection tag - othewise UI becomes unresponsive
			if ( tag == CommonTags.Selection )
				RaisePropertyChanged( () => IsSelected );
		}

		/// <summary>
		/// Called when the run command completes
		/// </summary>
		/// <param name="sender"></param>
		/// <param name="command"></param>
		private void OnRunCommandCompleted( object sender, ICommandBase command )
		{
			// Fires only for commands on this node's model, because the registration in the
			// constructor is keyed by m_model.
			RaiseAllPropertiesChanged();
		}

		/// <summary>
		/// Inner node id for GraphX
		/// </summary>
		public long ID
		{
			set
			{
				if ( m_ID == value )
					return;

				m_ID = value;
				RaisePropertyChanged( nameof( ID ) );
			}
			get { return m_ID; }
		}
		/// <summary>
		/// Any node processing behaiviour (ex. using this mode you can exclude vertices from drag update queries and other procedures)
		/// </summary>
		public ProcessingOptionEnum SkipProcessing
		{
			set
			{
				if ( m_SkipProcessing == value )
					return;

				m_SkipProcessing = value;
				RaisePropertyChanged( nameof( SkipProcessing ) );
			}
			get { return m_SkipProcessing; }
		}

		
		/// <summary>
		/// Uses identity only, so two view models that wrap the same node are still different
		/// vertices.
		/// </summary>
		public bool Equals( IGraphXVertex other )
		{
			return ReferenceEquals( this, other );
		}

		[DebuggerBrowsable( DebuggerBrowsableState.Never )]
		private long m_ID;

		[DebuggerBrowsable( DebuggerBrowsableState.Never )]
		private ProcessingOptionEnum m_SkipProcessing;

		[DebuggerBrowsable( DebuggerBrowsableState.Never )]
		private double m_Angle;

		public double Angle
		{
			get { return m_Angle; }
			set
			{
				if ( m_Angle == value )
					return;

				m_Angle = value;
				RaisePropertyChanged( nameof( Angle ) );
			}
		}	
		
		[DebuggerBrowsable( DebuggerBrowsableState.Never )]
		private int m_GroupId;

		/// <summary>
		/// Scans every edge in the graph, keeps those that touch this node, maps each to its other
		/// endpoint and reports whether any of them is filter-hidden. The cost grows with the total
		/// edge count, and a self-loop maps back to this node.
		/// </summary>
		public bool HasHiddenNeighbor =>
			m_viewModel.Graph.Edges
						.Where( e => this == e.Source || this == e.Target )
						.Select( e => this == e.Source ? e.Target : e.Source )
						.Any( v => v.IsFilterHidden );

		public Point Position
		{
			get
			{
				return m_model.Position;
			}
			// The model is updated before PositionChanged fires, so handlers that read Position
			// see the new value; PropertyChanged is raised last.
			set
			{
				if ( Position == value )
					return;

				m_model.Position = value;

				PositionChanged?.Invoke( this, value );

				RaisePropertyChanged( () => Position );
			}
		}

		public event Action<INetworkNodeViewModel, Point> PositionChanged;
		public int GroupId
		{
			set
			{
				if ( m_GroupId == value )
					return;

				m_GroupId = value;
				RaisePropertyChanged( nameof( GroupId ) );
			}

			get { return m_GroupId; }
		}

		/// <summary>
		/// Undoes each subscription made in the constructor; overrides such as the vendor view
		/// model remove their own handlers first and then call this.
		/// </summary>
		public virtual void Dispose()
		{
			m_commandRunnerService.UnregisterCommandCompletedEvent( m_model, OnRunCommandCompleted );
			m_filterModeService.CurrentFilterExpressionChanged -= OnCurrentFilterExpressionChanged;
			m_filterModeService.CurrentModeChanged -= OnCurrentFilterModeChanged;
			m_model.GetAttachedObject<ITagHolder>().TagChanged -= OnTagChanged;
		}

		public virtual INetworkNode NodeModel => m_model;

		/// <summary>
		/// Selection is the presence of the Selection tag on the model's tag holder, so tagging the
		/// node from elsewhere also changes this value, and OnTagChanged reports that change.
		/// </summary>
		public bool IsSelected
		{
			get { return m_model.GetAttachedObject<ITagHolder>().HasTag( CommonTags.Selection ); }
			set
			{
				if ( IsSelected == value )
					return;

				if ( value )
					m_model.GetAttachedObject<ITagHolder>().AddTag( CommonTags.Selection );
				else
					m_model.GetAttachedObject<ITagHolder>().RemoveTag( CommonTags.Selection );

				RaisePropertyChanged( () => IsSelected );
			}
		}

		private bool PassesFilter => !m_model.GetAttachedObject<ITagHolder>().HasTag( CommonTags.Filter );

		/// <summary>
		/// With a null expression all three flags below are false, whatever the mode.
		/// </summary>
		private bool IsFilteringTurnedOn => m_filterModeService.CurrentFilterExpression != null;

		/// <summary>
		/// A node passes when it lacks the Filter tag. At most one flag is true at a time because
		/// each needs a different mode: highlighted applies to passing nodes, while hidden and
		/// dimmed apply to failing ones.
		/// </summary>
		public bool IsFilterHighlighted => IsFilteringTurnedOn && PassesFilter && m_filterModeService.CurrentMode.Type == FilteringMode.TypeEnum.Highlighting;

		public bool IsFilterHidden => IsFilteringTurnedOn && !PassesFilter && m_filterModeService.CurrentMode.Type == FilteringMode.TypeEnum.Filtering;

		public bool IsFilterDimmed => IsFilteringTurnedOn && !PassesFilter && m_filterModeService.CurrentMode.Type == FilteringMode.TypeEnum.PartialFiltering;

		/// <summary>
		/// Keeps Icons free of duplicates. It adds an icon only when it is missing and wanted, and
		/// removes it only when it is present and unwanted, so calling twice with add true leaves
		/// one entry.
		/// </summary>
		protected void ModifyIcon( NodeIconType nodeIconType, bool add )
		{

			if ( Icons.Contains( nodeIconType ) && !add )
				Icons.Remove( nodeIconType );
			else if ( !Icons.Contains( nodeIconType ) & add )
				Icons.Add( nodeIconType );
		}
	}
}
