/*
 * Wraps one connection model as a graph edge between two node view models. The endpoints are fixed
 * at construction, while weight and routing points are kept in an internal
 * LayerNodeViewModelEdgeBase built from the same endpoints. Each instance takes its ID from a
 * counter shared by all instances.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Threading;
using GraphX.Measure;
using GraphX.PCL.Common.Enums;
using GraphX.PCL.Common.Interfaces;
using GraphX.PCL.Common.Models;
using DorroZa.Models.LogicalNetwork;

namespace DorroZa.Gui.ViewModels.LogicalNetwork
{
    public class ConnectionViewModel : IConnectionViewModel
    {
        private readonly INodeViewModel m_source;
        private readonly INodeViewModel m_target;
        private readonly LayerNodeViewModelEdgeBase m_edgeBase;
        /// <summary>
        /// Shared by every instance and only ever incremented, so IDs never repeat within a
        /// process.
        /// </summary>
        private static long s_nextEdgeIdForGraphX;

        public ConnectionViewModel(INodeViewModel source, INodeViewModel target, IConnection model)
        {
            if (source == null) throw new ArgumentNullException("source");
            if (target == null) throw new ArgumentNullException("target");
            if (model == null) throw new ArgumentNullException("model");

            m_source = source;
            m_target = target;
            m_edgeBase = new LayerNodeViewModelEdgeBase(source, target);

            // Interlocked.Increment returns the new value, so the first edge gets 1, the second 2,
            // and so on, even when edges are built on several threads at once.
            ID = Interlocked.Increment(ref s_nextEdgeIdForGraphX);
            Model = model;
        }

        public long ID { get; set; }

        public ProcessingOptionEnum SkipProcessing { get; set; }

        public bool IsSelfLoop
        {
            // Comes from the edge base, which was built from the same source and target as this
            // view model.
            get { return m_edgeBase.IsSelfLoop; }
        }

        public IConnection Model
        {
            get;
        }

        [SuppressMessage("ReSharper", "IntroduceOptionalParameters.Global")]
        public int? SourceConnectionPointId { get; set; }

        [SuppressMessage("ReSharper", "IntroduceOptionalParameters.Global")]
        public int? TargetConnectionPointId { get; set; }

        public bool ReversePath { get; set; }

        public INodeViewModel Source
        {
            get { return m_source; }
            // Assignments are ignored, so the endpoint stays the one passed to the constructor.
            set {}
        }

        public INodeViewModel Target
        {
            get { return m_target; }
            // Assignments are ignored here as well, so the target cannot be changed after
            // construction.
            set {}
        }

        public double Weight
        {
            get { return m_edgeBase.Weight; }
            set { m_edgeBase.Weight = value; }
        }

        public Point[] RoutingPoints
        {
            get { return m_edgeBase.RoutingPoints; }
            set { m_edgeBase.RoutingPoints = value; }
        }
    }
}
