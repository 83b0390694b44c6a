/*
 * Extends the device node with a baseline object created for each instance and exposed read-only
 * through Baseline.
 */
using System;
using System.Collections.Generic;
using VendorBranding;

namespace DorroZa.Models.PhysicalNetwork
{
    /// <summary>
    /// A device that's known about because the user has made preparations beforehand.
    /// </summary>
    public abstract class KnownDeviceNode : DeviceNode, IKnownDeviceNode
    {
        private readonly IDeviceBaseline m_baseline = new DeviceBaseline();

        protected KnownDeviceNode(Guid                                     id,
                                  INetwork                                 network,
                                  IEnumerable<IPort>                       ports,
                                  IEnumerable<Func<INetworkNode, object>>  attachedObjectConstructors,
                                  IVendor                                  vendor)
            : base(id, network, ports, attachedObjectConstructors, vendor)
        {
            // A change to the baseline's backup baseline calls the inherited MakeDirty, so the
            // node is marked the same way as by its property setters.
            m_baseline.BackupBaselineChanged += backupBaseline => MakeDirty();
        }

        public IDeviceBaseline Baseline { get { return m_baseline; } }
    }
}
