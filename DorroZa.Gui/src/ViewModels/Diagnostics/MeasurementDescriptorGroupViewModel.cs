/*
 * Builds a group node of the measurement descriptor tree. The constructor asks the group
 * descriptor for its children on the given device node and fills ChildDescriptors asynchronously.
 * The continuation runs on the UI task scheduler, so the collection changes on the UI thread. Each
 * child is built through the factory, which can create further groups and so extend the tree
 * recursively. IsGatheringGroupMeasurements is true while the lookup is pending. A group that ends
 * up with no children removes itself from its parent's collection, so empty groups drop out of the
 * tree.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Media;
using DorroZa.Common;
using DorroZa.Diagnostics.Descriptors;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.Diagnostics
{
    // ViewModel для групп описателей измерений.
    // Они и сами могут извлечь из результат из узла и 
    // иметь дочерние описатели измерений.
    public class MeasurementDescriptorGroupViewModel : AbstractMeasurementDescriptorViewModel, IMeasurementDescriptorGroupViewModel
    {
        /// <summary>
        /// The parent is typed as object so that the two public overloads can share this body.
        /// diagViewModel and presetLegendColors are not checked here; they are passed on to the
        /// children.
        /// </summary>
        protected MeasurementDescriptorGroupViewModel(IViewModel diagViewModel, object parent, IKnownDeviceNode model, IMeasurementDescriptorGroup mdg, IUIThreadSynchronizer uiThreadSynchronizer, IMeasurementDescriptorViewModelFactory factory, IReadOnlyList<Color> presetLegendColors)
            :base(mdg, parent)
        {
            if (model == null)
                throw new ArgumentNullException("model");
            if (mdg == null)
                throw new ArgumentNullException("mdg");
            if (uiThreadSynchronizer == null)
                throw new ArgumentNullException("uiThreadSynchronizer");
            if (factory == null)
                throw new ArgumentNullException("factory");
            // The collection is created before the lookup starts, so a view can bind to it at once
            // and see the children appear later.
            ChildDescriptors = new ObservableCollection<IAbstractMeasurementDescriptorViewModel>();
            // В конструкторе инициализируется дочерний массив ChildDescriptors описателей измерений.
            IsGatheringGroupMeasurements = true;
            // The continuation runs for every outcome of the task. A faulted or cancelled lookup
            // adds nothing, and the group then unlinks itself below.
            mdg.GetChildren(model, CancellationToken.None).ContinueWith(t => 
            {
                if (t.Status == TaskStatus.RanToCompletion)
                {
                    bool noChildDescriptors = !(t.Result.ToArray().Any());
                    if (!noChildDescriptors)
                    {
                        foreach (var subMdg in t.Result)
                        {
                            // Each child gets this group as its parent, so the child's
                            // MonitoredDevice resolves through this group.
                            ChildDescriptors.Add(factory.Create(diagViewModel, this, model, subMdg, presetLegendColors));
                        }
                    }
                }
                // Covers an empty result and a failed lookup alike; the group leaves the tree
                // instead of showing as an empty node.
                if(!ChildDescriptors.Any())
                    UnlinkFromParent();
                IsGatheringGroupMeasurements = false;
            }, uiThreadSynchronizer.UITaskScheduler);
        }

        /// <summary>
        /// Picks the collection by parent type: a device's MeasurementDescriptors or a group's
        /// ChildDescriptors. Remove has effect only if the parent has already added this instance
        /// by the time the continuation runs.
        /// </summary>
        private void UnlinkFromParent()
        {
            if (Parent is IMonitoredDeviceViewModel)
                ((IMonitoredDeviceViewModel)Parent).MeasurementDescriptors.Remove(this);
            else
                ((IMeasurementDescriptorGroupViewModel)Parent).ChildDescriptors.Remove(this);
        }

        public MeasurementDescriptorGroupViewModel(IViewModel diagViewModel, IMonitoredDeviceViewModel parent, IKnownDeviceNode model, IMeasurementDescriptorGroup mdg, IUIThreadSynchronizer uiThreadSynchronizer, IMeasurementDescriptorViewModelFactory factory, IReadOnlyList<Color> presetLegendColors)
            : this(diagViewModel, (object)parent, model, mdg, uiThreadSynchronizer, factory, presetLegendColors)
        {
        }

        public MeasurementDescriptorGroupViewModel(IViewModel diagViewModel, IMeasurementDescriptorGroupViewModel parent, IKnownDeviceNode model, IMeasurementDescriptorGroup mdg, IUIThreadSynchronizer uiThreadSynchronizer, IMeasurementDescriptorViewModelFactory factory, IReadOnlyList<Color> presetLegendColors)
            : this(diagViewModel, (object)parent, model, mdg, uiThreadSynchronizer, factory, presetLegendColors)
        {
        }

        bool m_isGatheringGroupMeasurements;
        public bool IsGatheringGroupMeasurements
        {
            // The setter is private, so only the constructor and its continuation change this
            // flag.
            private set
            {
                if (m_isGatheringGroupMeasurements == value)
                    return;
                m_isGatheringGroupMeasurements = value;
                RaisePropertyChanged(() => IsGatheringGroupMeasurements);
            }
            get { return m_isGatheringGroupMeasurements; }
        }

        public ObservableCollection<IAbstractMeasurementDescriptorViewModel> ChildDescriptors { get; }
    }
}
