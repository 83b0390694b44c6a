/*
 * Creates monitored device view models. It holds the descriptor factories and command line
 * switches that stay the same for every device. The caller supplies the per-device values: the
 * diagnostics view model, the node and the legend colors. The stored switches are passed on, so
 * each device descriptor follows the experimental-features setting.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.Diagnostics
{
    public class MonitoredDeviceViewModelFactory : IMonitoredDeviceViewModelFactory
    {
        private readonly DorroZa.Diagnostics.Descriptors.IDeviceDescriptorFactory m_deviceDescriptorFactory;
        private readonly IMeasurementDescriptorViewModelFactory m_measurementDescriptorViewModelFactory;
        private readonly ICommandLineSwitches m_commandLineSwitches;

        public MonitoredDeviceViewModelFactory(
            DorroZa.Diagnostics.Descriptors.IDeviceDescriptorFactory deviceDescriptorFactory,
            IMeasurementDescriptorViewModelFactory measurementDescriptorViewModelFactory,
            ICommandLineSwitches commandLineSwitches)
        {
            if (deviceDescriptorFactory == null)
                throw new ArgumentNullException("deviceDescriptorFactory");
            if (measurementDescriptorViewModelFactory == null)
                throw new ArgumentNullException("measurementDescriptorViewModelFactory");
            if (commandLineSwitches == null)
                throw new ArgumentNullException("commandLineSwitches");

            m_deviceDescriptorFactory = deviceDescriptorFactory;
            m_measurementDescriptorViewModelFactory = measurementDescriptorViewModelFactory;
            m_commandLineSwitches = commandLineSwitches;
        }

        /// <summary>
        /// Each call returns a new view model. That view model builds its device descriptor and
        /// measurement view models immediately. Its constructor rejects a null diagnostics view
        /// model, node or color list.
        /// </summary>
        public IMonitoredDeviceViewModel Create(IViewModel diagViewModel, IKnownDeviceNode model, IReadOnlyList<Color> presetLegendColors)
        {
            return new MonitoredDeviceViewModel(diagViewModel, model, m_deviceDescriptorFactory, m_measurementDescriptorViewModelFactory, presetLegendColors, m_commandLineSwitches);
        }
    }
}
