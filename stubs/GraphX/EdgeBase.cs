// Stands in for GraphX's GraphX.PCL.Common.Models.EdgeBase (GraphX is not served on NuGet): a plain graph
// edge with the weight and routing points the edge view models keep in it.
using GraphX.Measure;
using GraphX.PCL.Common.Enums;
using GraphX.PCL.Common.Interfaces;

namespace GraphX.PCL.Common.Models
{
    public abstract class EdgeBase<TVertex> : IGraphXEdge<TVertex>
    {
        protected EdgeBase(TVertex source, TVertex target, double weight = 1)
        {
            Source = source;
            Target = target;
            Weight = weight;
        }

        public long ID { get; set; }
        public TVertex Source { get; set; }
        public TVertex Target { get; set; }
        public double Weight { get; set; }
        public Point[] RoutingPoints { get; set; }
        public bool IsSelfLoop => Equals(Source, Target);
        public int? SourceConnectionPointId { get; set; }
        public int? TargetConnectionPointId { get; set; }
        public bool ReversePath { get; set; }
        public ProcessingOptionEnum SkipProcessing { get; set; }
    }
}
