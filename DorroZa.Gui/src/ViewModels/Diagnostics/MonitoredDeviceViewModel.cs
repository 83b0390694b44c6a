/*
 * Wraps a known device node as a view model for monitoring it. The constructor builds a device
 * descriptor from the node, honoring the experimental-features switch. It then creates one
 * measurement descriptor view model for each of that descriptor's measurements, passing each one
 * the diagnostics view model, this device view model, the node and the shared legend colors. IP
 * address, hostname and location are read through the descriptor, not the node.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Windows.Media;

namespace DorroZa.Gui.ViewModels.Diagnostics
{
    public class MonitoredDeviceViewModel : WeViewModelBase, IMonitoredDeviceViewModel
    {
        public MonitoredDeviceViewModel(
            IViewModel diagViewModel,
            DorroZa.Models.PhysicalNetwork.IKnownDeviceNode model,
            DorroZa.Diagnostics.Descriptors.IDeviceDescriptorFactory deviceDescriptorFactory,
            IMeasurementDescriptorViewModelFactory measurementDescriptorViewModelFactory,
            IReadOnlyList<Color> presetLegendColors,
            ICommandLineSwitches commandLineSwitches)
        {
            if (diagViewModel == null)
                throw new ArgumentNullException("diagViewModel");
            if (model == null)
                throw new ArgumentNullException("model");
            if (deviceDescriptorFactory == null)
                throw new ArgumentNullException("deviceDescriptorFactory");
            if (measurementDescriptorViewModelFactory == null)
                throw new ArgumentNullException("measurementDescriptorViewModelFactory");
            if (presetLegendColors == null)
                throw new ArgumentNullException("presetLegendColors");
            if (commandLineSwitches == null)
                throw new ArgumentNullException("commandLineSwitches");

            Model = model;
            // This must be set before the collection below is built, because the collection
            // enumerates this descriptor's MeasurementDescriptors.
            DeviceDescriptor = deviceDescriptorFactory.Create(model, commandLineSwitches.ExperimentalFeatures);

            MeasurementDescriptors = new ObservableCollection<IAbstractMeasurementDescriptorViewModel>(
                DeviceDescriptor.MeasurementDescriptors.Select(
                    (md) => measurementDescriptorViewModelFactory.Create(diagViewModel, this, model, md, presetLegendColors)
                ));
        }

        public DorroZa.Models.PhysicalNetwork.IKnownDeviceNode Model { get; }
        public DorroZa.Diagnostics.Descriptors.IDeviceDescriptor DeviceDescriptor { get; }
        public ObservableCollection<IAbstractMeasurementDescriptorViewModel> MeasurementDescriptors { get; }

        public IPAddress IpAddress => DeviceDescriptor.IPAddress;
        public string Hostname => DeviceDescriptor.Hostname;
        public string Location => DeviceDescriptor.Location;

        /// <summary>
        /// The hash depends only on the IP address, so view models for the same address hash alike.
        /// A null IpAddress makes this throw.
        /// </summary>
        public override int GetHashCode()
        {
            return IpAddress.GetHashCode();
        }
    }
}
