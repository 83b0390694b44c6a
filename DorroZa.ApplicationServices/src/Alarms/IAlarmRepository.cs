/*
 * Declares a store of alarms: find the last alarm of a given type that matches a predicate, and
 * add, replace or delete alarms.
 */
using System;

namespace DorroZa.ApplicationServices.Alarms
{
    public interface IAlarmRepository
    {
        T LastOrDefault<T>(Func<T, bool> predicate) where T : IAlarm;
        void Add(IAlarm alarm);
        void Replace(IAlarm oldAlarm, IAlarm newAlarm);
        void Delete(IAlarm alarm);
    }
}
