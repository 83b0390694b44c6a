/*
 * Chooses the view model type for a descriptor: a group descriptor gets a group view model, and
 * any other descriptor gets a concrete one. The factory passes itself to each group it creates, so
 * nested groups build their children through the same factory and share its UI thread
 * synchronizer. The two Create overloads differ only in the parent type, which selects the
 * matching constructor overload.
 */
using System;
using System.Collections.Generic;
using System.Windows.Media;
using DorroZa.Common;
using DorroZa.Diagnostics.Descriptors;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.Diagnostics
{
    // Вспомогательный класс для создания соответствующего типа ViewModel
    // для описателей измерений.
    public class MeasurementDescriptorViewModelFactory : IMeasurementDescriptorViewModelFactory
    {
        private readonly IUIThreadSynchronizer m_uiThreadSynchronizer;

        public MeasurementDescriptorViewModelFactory(IUIThreadSynchronizer uiThreadSynchronizer)
        {
            if (uiThreadSynchronizer == null)
                throw new ArgumentNullException("uiThreadSynchronizer");
            m_uiThreadSynchronizer = uiThreadSynchronizer;
        }

        public IAbstractMeasurementDescriptorViewModel Create(IViewModel diagViewModel, IMeasurementDescriptorGroupViewModel parent, IKnownDeviceNode model, IAbstractMeasurementDescriptor amd, IReadOnlyList<Color> presetLegendColors)
        {
            var groupMdg = amd as IMeasurementDescriptorGroup;
            if(groupMdg != null)
                return new MeasurementDescriptorGroupViewModel(diagViewModel, parent, model, groupMdg, m_uiThreadSynchronizer, this, presetLegendColors);
            // A descriptor that is not a group is cast to the concrete interface, so a descriptor
            // that implements neither interface throws InvalidCastException.
            return new ConcreteMeasurementDescriptorViewModel(diagViewModel, parent, (IConcreteMeasurementDescriptor)amd, presetLegendColors);
        }

        /// <summary>
        /// Same choice as above, for descriptors that hang directly under a monitored device.
        /// </summary>
        public IAbstractMeasurementDescriptorViewModel Create(IViewModel diagViewModel, IMonitoredDeviceViewModel parent, IKnownDeviceNode model, IAbstractMeasurementDescriptor amd, IReadOnlyList<Color> presetLegendColors)
        {
            var groupMdg = amd as IMeasurementDescriptorGroup;
            if (groupMdg != null)
                return new MeasurementDescriptorGroupViewModel(diagViewModel, parent, model, groupMdg, m_uiThreadSynchronizer, this, presetLegendColors);
            return new ConcreteMeasurementDescriptorViewModel(diagViewModel, parent, (IConcreteMeasurementDescriptor)amd, presetLegendColors);
        }
    }
}
