/*
 * A node view model for a layer node. Its icon text shows the layer's name, and its alarm state
 * covers the known device nodes among the layer's device models. The constructor hooks alarms for
 * each of those devices and subscribes to layer renames. Dispose undoes both before the base
 * cleanup.
 */
using System.Linq;
using System.Linq.Expressions;
using DorroZa.ApplicationServices.Alarms;
using DorroZa.Models.LogicalNetwork;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Common;
using DorroZa.ApplicationServices;

namespace DorroZa.Gui.ViewModels.LogicalNetwork
{
    public class LayerNodeViewModel : NodeViewModel, ILayerNodeViewModel
    {
        public LayerNodeViewModel(ILayerNode node, ISelectionService selectionService, IAlarmService alarmService, IUIThreadSynchronizer uiThreadSynchronizer)
            : base(node, selectionService, alarmService, uiThreadSynchronizer)
        {
            // Only device models that are IKnownDeviceNode are hooked, and any other kind is
            // skipped.
            foreach (var child in node.GetDeviceModels().OfType<IKnownDeviceNode>())
            {
                HookModelAlarms(child);
            }
            // The icon text is the layer's name, so renaming the layer must refresh it.
            node.Layer.NameChanged += OnLayerNameChanged;
        }

        private void OnLayerNameChanged(ILayer layer, string name)
        {
            // The icon text is read from the layer on each access, so a property notification is
            // all that is needed to refresh it.
            RaisePropertyChanged(() => IconText);
        }

        public new ILayerNode Model
        {
            get { return (ILayerNode)base.Model; }
        }

        public override string IconText
        {
            get { return Model.Layer.Name; }
        }

        protected override bool DoesAlarmAffectThisNode(IAlarm alarm)
        {
            // Reads the device models again for each alarm, so the check uses the layer's current
            // devices. One matching device is enough.
            return Model.GetDeviceModels().OfType<IKnownDeviceNode>().Any(alarm.Affects);
        }

        public override void Dispose()
        {
            foreach (var child in Model.GetDeviceModels().OfType<IKnownDeviceNode>())
            {
                // Each call drops the service subscription and every stored alarm, whatever device
                // is passed.
                UnhookModelAlarms(child);
            }
            Model.Layer.NameChanged -= OnLayerNameChanged;
            // The base Dispose detaches the position and tag handlers that the base constructor
            // added.
            base.Dispose();
        }
    }
}
