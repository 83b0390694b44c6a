/*
 * Holds the state shared by the measurement descriptor view models: a label copied from the
 * descriptor's name, and a parent that is either a monitored device view model or a descriptor
 * group view model. ParentGroup and MonitoredDevice work from that parent, and MonitoredDevice
 * climbs group by group until it reaches the device.
 */
using System;
using DorroZa.Diagnostics.Descriptors;

namespace DorroZa.Gui.ViewModels.Diagnostics
{
    // Базовый класс для ViewModel-ей описателей измерений.
    public abstract class AbstractMeasurementDescriptorViewModel : WeViewModelBase, IAbstractMeasurementDescriptorViewModel
    {
        protected AbstractMeasurementDescriptorViewModel(IAbstractMeasurementDescriptor amd, object parent)
        {
            if (amd == null)
                throw new ArgumentNullException("amd");
            if (parent == null)
                throw new ArgumentNullException("parent");

            Label = amd.Name;
            Parent = parent;
        }

        public string Label { get; }

        /// <summary>
        /// Parent item for this instance.
        /// </summary>
        public object Parent { get; }

        public IMeasurementDescriptorGroupViewModel ParentGroup { get => Parent as IMeasurementDescriptorGroupViewModel; }

        public IMonitoredDeviceViewModel MonitoredDevice
        {
            // Any parent that is not a device is cast to a group, so a parent of any other type
            // throws InvalidCastException here.
            get => Parent is IMonitoredDeviceViewModel ? (IMonitoredDeviceViewModel)Parent : ((IMeasurementDescriptorGroupViewModel)Parent).MonitoredDevice;
        }

        public override int GetHashCode()
        {
            int result = Label.GetHashCode();
            // Mixes the label and parent hashes with the multiplier 397; the derived concrete view
            // model uses this value in its constructor to pick a legend color.
            result = (result*397) ^ (Parent?.GetHashCode() ?? 0);
            return result;
        }
    }
}
