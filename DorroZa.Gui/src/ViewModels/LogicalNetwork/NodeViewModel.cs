/*
 * A base view model for a logical network node. Position passes through to the model, and
 * selection is read from the model's tag holder. HasActiveAlarms is computed from a set of tracked
 * alarms. Subclasses call HookModelAlarms for each device, which subscribes once to the alarm
 * service and seeds the set from its snapshot. After that, added and removed alarms are handled on
 * the UI thread through CallAsync and filtered by the subclass's DoesAlarmAffectThisNode. An alarm
 * leaves the set when its ActiveChanged fires or when the service removes it. Dispose drops all
 * alarms and model subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Windows;
using GraphX.PCL.Common.Enums;
using GraphX.PCL.Common.Interfaces;
using GraphX.PCL.Common.Models;
using DorroZa.ApplicationServices;
using DorroZa.ApplicationServices.Alarms;
using DorroZa.ApplicationServices.Tagging;
using DorroZa.Common;
using DorroZa.Models.LogicalNetwork;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.LogicalNetwork
{
    public abstract class NodeViewModel : WeViewModelBase, INodeViewModel
    {
        private readonly IAlarmService m_alarmService;
        private readonly IUIThreadSynchronizer m_uiThreadSynchronizer;
        /// <summary>
        /// Set semantics mean an alarm added twice is stored once, and its ActiveChanged handler is
        /// attached once.
        /// </summary>
        private readonly ISet<IAlarm> m_alarms = new HashSet<IAlarm>();

        protected NodeViewModel(INode node, ISelectionService selectionService, IAlarmService alarmService, IUIThreadSynchronizer uiThreadSynchronizer)
        {
            if (selectionService == null) throw new ArgumentNullException("selectionService");
            if (alarmService == null) throw new ArgumentNullException("alarmService");
            if (uiThreadSynchronizer == null) throw new ArgumentNullException("uiThreadSynchronizer");

            m_alarmService = alarmService;
            m_uiThreadSynchronizer = uiThreadSynchronizer;

            Model = node;
            Position = node.Position;
            node.PositionChanged += OnModelPositionChanged;

            // Selection is stored as a tag on the model, so IsSelected is refreshed from tag
            // changes.
            node.GetAttachedObject<ITagHolder>().TagChanged += OnTagChanged;
        }

        private void OnModelPositionChanged(INode sender, Point point)
        {
            RaisePropertyChanged(() => Position);
            // Forwards the model's move with this view model as the sender.
            PositionChanged?.Invoke(this, point);
        }

        private void OnTagChanged(ITagHolder tagHolder, ITag tag, bool tagAdded)
        {
            // Raised for any tag change, not only the selection tag, so listeners may be notified
            // while IsSelected stays the same.
            RaisePropertyChanged(() => IsSelected);
        }

        public INode Model
        {
			get;
        }

        public bool Equals(IGraphXVertex other)
        {
            throw new NotImplementedException();
        }

		public long ID{get;set;}

        public ProcessingOptionEnum SkipProcessing{get;set;}

        public int GroupId{get;set;}

        public double Angle{get;set;}

        public Point Position
        {
            get
            {
                return Model.Position;
            }
            set
            {
                // Skips the model write and the notification when the point is unchanged.
                if (System.Collections.Generic.EqualityComparer<Point>.Default.Equals(Position, value))
                    return;

                Model.Position = value;
                RaisePropertyChanged(() => Position);
            }
        }

        public event Action<INodeViewModel, Point> PositionChanged;

        public virtual void Dispose()
        {
            // The set is copied first because RemoveAlarm changes m_alarms, and changing a HashSet
            // while enumerating it throws InvalidOperationException.
            RemoveAlarms(m_alarms.ToArray());
            Model.PositionChanged -= OnModelPositionChanged;
            Model.GetAttachedObject<ITagHolder>().TagChanged -= OnTagChanged;
        }

        public bool IsSelected
        {
            get { return Model.GetAttachedObject<ITagHolder>().HasTag(CommonTags.Selection); }
        }

        private bool m_hasActiveAlarms;

        public bool HasActiveAlarms
        {
            private set
            {
                // Notifies only on a real change, so recomputing with the same result stays
                // silent.
                if (m_hasActiveAlarms == value)
                    return;

                m_hasActiveAlarms = value;
                RaisePropertyChanged(() => HasActiveAlarms);
            }
            get { return m_hasActiveAlarms; }
        }

        public abstract string IconText
        {
            get;
        }

        /// <summary>
        /// Drops the service subscription and every tracked alarm, so the node tracks nothing
        /// afterwards, whatever device is passed.
        /// </summary>
        protected void UnhookModelAlarms(IKnownDeviceNode old)
        {
            m_alarmService.AlarmAdded -= OnAlarmAdded;
            m_alarmService.AlarmRemoved -= OnAlarmRemoved;
            RemoveAlarms(m_alarms.ToArray());
        }

        private void RemoveAlarms(IEnumerable<IAlarm> alarms)
        {
            foreach (var alarm in alarms)
            {
                RemoveAlarm(alarm);
            }
        }

        private void RemoveAlarm(IAlarm alarm)
        {
            // Removing a handler that was never attached does nothing, so this is harmless for any
            // alarm.
            alarm.ActiveChanged -= OnAlarmActiveChanged;
            m_alarms.Remove(alarm);
            // Recomputed after each removal, so the flag falls to false once the last active alarm
            // is gone.
            UpdateHasActiveAlarms();
        }

        protected abstract bool DoesAlarmAffectThisNode(IAlarm alarm);

        protected void HookModelAlarms(IKnownDeviceNode @new)
        {
            // Removing before adding keeps one subscription however many devices are hooked, so
            // each service event runs the handler once.
            m_alarmService.AlarmAdded -= OnAlarmAdded;
            m_alarmService.AlarmRemoved -= OnAlarmRemoved;
            m_alarmService.AlarmAdded += OnAlarmAdded;
            m_alarmService.AlarmRemoved += OnAlarmRemoved;
            // Seeds the set from alarms that already exist, active and affecting this device,
            // instead of waiting for AlarmAdded.
            AddAlarms(m_alarmService.GetAlarmsSnapshot().Where(a => a.IsActive && a.Affects(@new)));
        }

        private void AddAlarms(IEnumerable<IAlarm> alarms)
        {
            foreach (var alarm in alarms)
            {
                AddAlarm(alarm);
            }
        }

        private void AddAlarm(IAlarm alarm)
        {

            if (m_alarms.Add(alarm))
                alarm.ActiveChanged += OnAlarmActiveChanged;
            // Recomputed even when the alarm was already tracked.
            UpdateHasActiveAlarms();
        }

        private void OnAlarmActiveChanged(IAlarm alarm)
        {
            // Any change of the active state removes the alarm. An alarm that becomes active again
            // is tracked only if AlarmAdded reports it again.
            RemoveAlarm(alarm);
        }

        private void OnAlarmAdded(IAlarm alarm, AlarmStatus alarmStatus)
        {
            // Service events may arrive on another thread. The check and the set change run
            // through the UI thread synchronizer, so m_alarms is changed only there.
            m_uiThreadSynchronizer.CallAsync(() =>
            {
                if (alarm.IsActive && DoesAlarmAffectThisNode(alarm))
                {
                    AddAlarm(alarm);
                }
            }, false);

        }

        private void OnAlarmRemoved(IAlarm alarm)
        {
            m_uiThreadSynchronizer.CallAsync(() =>
            {
                // There is no IsActive check here, so an affecting alarm is dropped whatever its
                // state.
                if (DoesAlarmAffectThisNode(alarm))
                {
                    RemoveAlarm(alarm);
                }
            }, false);
        }

        private void UpdateHasActiveAlarms()
        {
            // For example, a set holding one active and one inactive alarm gives true, and an
            // empty set gives false.
            HasActiveAlarms = m_alarms.Any(a => a.IsActive);
        }
    }
}
