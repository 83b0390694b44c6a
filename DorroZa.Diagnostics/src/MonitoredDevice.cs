/*
 * Immutable pairing of a device descriptor with its network model node and the measurements chosen
 * for it. The processor reads the node's SNMP read community and the descriptor's IP address from
 * it.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using DorroZa.Diagnostics.Descriptors;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Diagnostics
{
    public class MonitoredDevice : IMonitoredDevice
    {
        public MonitoredDevice(
            IKnownDeviceNode modelObject,
            IDeviceDescriptor descriptor,
            IEnumerable<IConcreteMeasurementDescriptor> selectedMeasurements)
        {
            if (modelObject == null)
                throw new ArgumentNullException(nameof(modelObject));
            if (descriptor == null)
                throw new ArgumentNullException(nameof(descriptor));
            if (selectedMeasurements == null)
                throw new ArgumentNullException(nameof(selectedMeasurements));

            ModelObject = modelObject;
            Descriptor = descriptor;
            // Copied to an array, so a lazy or later-modified caller sequence is evaluated once
            // and cannot change the selection afterwards.
            SelectedMeasurements = selectedMeasurements.ToArray();
        }

        public IDeviceDescriptor Descriptor { get; }

        public IEnumerable<IConcreteMeasurementDescriptor> SelectedMeasurements { get; }

        public IKnownDeviceNode ModelObject { get; }
    }
}
