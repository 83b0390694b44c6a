/*
 * Declares the alarm service. It is initialized with a project and can be stopped, frozen and
 * thawed. It gives alarm snapshots, events for reload, add and remove, and accepts
 * configuration-baseline conditions for known devices. AlarmStatus tells listeners whether an
 * added alarm was newly detected or loaded from persistence.
 */
using System;
using DorroZa.Models;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.ApplicationServices.Alarms
{
    public enum AlarmStatus
    {
        NewlyDetected,
        LoadedFromPersistence
    }

    public interface IAlarmService : IDisposable
    {
        event Action Reloaded;

        event Action<IAlarm, AlarmStatus> AlarmAdded;
        event Action<IAlarm> AlarmRemoved;

        IAlarm[] GetAlarmsSnapshot();

        void Freeze();
        void Thaw();

        void Initialize(IProject project);
        void Stop();

        event Action<bool> HasActiveAlarmsChanged;

        void PostMissingConfigurationBaseline(IKnownDeviceNode node, bool baselineIsMissing);
        void PostConfigurationBaselineDifference(IKnownDeviceNode node, bool hasBaselineDifference);
    }
}
