/*
 * Descriptor group whose children are not stored but produced on demand by a caller-supplied query
 * for a given device node. GetChildren runs that query on the thread pool, copies its results into
 * a list, and then sets this group as the Parent of each child before returning them.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Diagnostics.Descriptors
{
    public class LazyMeasurementDescriptorGroup : AbstractMeasurementDescriptor, IMeasurementDescriptorGroup
    {
        private readonly Func<IKnownDeviceNode, CancellationToken, IEnumerable<IAbstractMeasurementDescriptor>>
            m_childQuery;

        public LazyMeasurementDescriptorGroup(
            string name, Func<IKnownDeviceNode, CancellationToken, IEnumerable<IAbstractMeasurementDescriptor>> childQuery)
            : base(name)
        {
            if (childQuery == null)
            {
                throw new ArgumentNullException("childQuery");
            }

            m_childQuery = childQuery;
        }

        public Task<IEnumerable<IAbstractMeasurementDescriptor>> GetChildren(
            IKnownDeviceNode deviceNode, CancellationToken cancellationToken)
        {
            // Copying into a List forces the query to run fully inside Task.Run, so the same
            // descriptor instances that get their Parent set are the ones returned.
            return Task.Run(
                    () => (IEnumerable<IAbstractMeasurementDescriptor>)new List<IAbstractMeasurementDescriptor>(
                        m_childQuery(deviceNode, cancellationToken)), cancellationToken)
                .ContinueWith(
                    t =>
                    {
                        // Because of NotOnFaulted, a query that throws cancels this continuation,
                        // so the returned task ends canceled rather than faulted.
                        if (t.Status == TaskStatus.RanToCompletion)
                        {
                            foreach (IAbstractMeasurementDescriptor descriptor in t.Result)
                            {
                                descriptor.Parent = this;
                            }
                        }

                        return t.Result;
                    }, cancellationToken, TaskContinuationOptions.NotOnFaulted, TaskScheduler.Default);
        }
    }
}
