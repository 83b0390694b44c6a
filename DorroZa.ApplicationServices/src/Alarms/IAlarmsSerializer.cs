/*
 * Declares loading and storing a project's AlarmCollection, with one call for each direction.
 */
using DorroZa.Models;

namespace DorroZa.ApplicationServices.Alarms
{
    public interface IAlarmsSerializer
    {
        AlarmCollection LoadAlarms(IProject project);
        void StoreAlarms(IProject project, AlarmCollection alarms);
    }
}
