/*
 * Device node view model that tracks the active alarms affecting its node and exposes
 * HasActiveAlarms. It seeds the list from an alarm snapshot. It keeps the list current from the
 * alarm service's added and removed events and from each tracked alarm's ActiveChanged event,
 * making list changes through the UI thread synchronizer.
 */
using GalaSoft.MvvmLight.Messaging;
using DorroZa.ApplicationServices.Filtering;
using System;
using System.Collections.Generic;
using System.Linq;
using DorroZa.ApplicationServices.Alarms;
using DorroZa.ApplicationServices.Tagging;
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.PhysicalNetwork
{
  public abstract class KnownDeviceNodeViewModel : DeviceNodeViewModel, IKnownDeviceNodeViewModel
  {
    private readonly IAlarmService m_alarmService;
    private readonly IUIThreadSynchronizer m_uiThreadSynchronizer;
    /// <summary>
    /// Holds each alarm once, and an alarm's ActiveChanged handler is attached exactly while that
    /// alarm is in the list.
    /// </summary>
    private readonly IList<IAlarm> m_activeAlarms = new List<IAlarm>();

    protected KnownDeviceNodeViewModel(IViewModel viewModel, IKnownDeviceNode node, IMessenger messenger,
      IFilteringModeService filterModeService, IAlarmService alarmService, IUIThreadSynchronizer uiThreadSynchronizer,
      ICommandRunnerService commandRunnerService)
      : base(viewModel, node, messenger, filterModeService, commandRunnerService, uiThreadSynchronizer)
    {
      if (alarmService == null) throw new ArgumentNullException("alarmService");
      if (uiThreadSynchronizer == null) throw new ArgumentNullException("uiThreadSynchronizer");

      m_alarmService = alarmService;
      m_uiThreadSynchronizer = uiThreadSynchronizer;

      // Subscribing before the snapshot is read means an alarm added in between is not missed. If
      // it arrives both ways, the duplicate check in AddAlarm keeps a single entry.
      m_alarmService.AlarmAdded += OnAlarmAdded;
      m_alarmService.AlarmRemoved += OnAlarmRemoved;

      m_uiThreadSynchronizer.CallAsync(() =>
      {
        bool hasChanges = false;
        foreach (var alarm in m_alarmService.GetAlarmsSnapshot().Where(a => a.IsActive && a.Affects(node)))
        {
          AddAlarm(alarm);
          hasChanges = true;
        }

        // Raised only if the snapshot added something, since the list starts empty.
        if (hasChanges)
          RaisePropertyChanged(() => HasActiveAlarms);
      }, false);
    }

    public bool HasActiveAlarms => m_activeAlarms.Count > 0;

    public void UnsubscribeFromAlarmService()
    {
      m_alarmService.AlarmAdded -= OnAlarmAdded;
      m_alarmService.AlarmRemoved -= OnAlarmRemoved;
    }

    private void AddAlarm(IAlarm alarm)
    {
      if (!m_activeAlarms.Contains(alarm))
      {
        m_activeAlarms.Add(alarm);
        alarm.ActiveChanged += OnAlarmActivenessChanged;
      }
    }

    private void RemoveAlarm(IAlarm alarm)
    {
      if (m_activeAlarms.Remove(alarm))
      {
        alarm.ActiveChanged -= OnAlarmActivenessChanged;
      }
    }

    private void OnAlarmAdded(IAlarm alarm, AlarmStatus alarmStatus)
    {
      m_uiThreadSynchronizer.CallAsync(() =>
      {
        if (NodeModel != null && alarm.IsActive && alarm.Affects(NodeModel))
        {
          AddAlarm(alarm);
          RaisePropertyChanged(() => HasActiveAlarms);
        }
      }, false);
    }

    private void OnAlarmActivenessChanged(IAlarm alarm)
    {
      // Any activeness change is handled as a removal; only alarms that were active when added are
      // tracked.
      OnAlarmRemoved(alarm);
    }

    private void OnAlarmRemoved(IAlarm alarm)
    {
      m_uiThreadSynchronizer.CallAsync(() =>
      {
        // IsActive is not checked here, so an alarm that affects this node is dropped whatever its
        // state.
        if (NodeModel != null && alarm.Affects(NodeModel))
        {
          RemoveAlarm(alarm);
          RaisePropertyChanged(() => HasActiveAlarms);
        }
      }, false);
    }
  }
}
