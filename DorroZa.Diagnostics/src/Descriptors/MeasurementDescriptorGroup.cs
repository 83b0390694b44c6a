/*
 * A measurement group whose children are fixed when it is built. The constructor copies the given
 * descriptors and makes itself the Parent of each one, so walking up from any child reaches this
 * group. GetChildren then hands back that same fixed set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Diagnostics.Descriptors
{
    public class MeasurementDescriptorGroup : AbstractMeasurementDescriptor, IMeasurementDescriptorGroup
    {
        private readonly IAbstractMeasurementDescriptor[] m_children;

        public Task<IEnumerable<IAbstractMeasurementDescriptor>> GetChildren(
              IKnownDeviceNode deviceNode,
              CancellationToken cancellationToken)
        {
            // The device node and cancellation token are ignored, and every call returns the same
            // array, already completed.
            return Task.FromResult<IEnumerable<IAbstractMeasurementDescriptor>>(m_children);
        }

        public MeasurementDescriptorGroup(
            string name,
            IEnumerable<IAbstractMeasurementDescriptor> children)
            : base(name)
        {
            if (children == null)
            {
                throw new ArgumentNullException("children");
            }

            m_children = children.ToArray();

            foreach (var child in m_children)
            {
                // This assignment replaces any Parent the child already had, so a descriptor
                // placed in two groups points only to the one built last.
                child.Parent = this;
            }
        }
    }
}
