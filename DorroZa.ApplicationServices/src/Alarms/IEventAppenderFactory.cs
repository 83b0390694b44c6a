/*
 * Declares creating an IEventAppender for a given project.
 */
using DorroZa.Models;

namespace DorroZa.ApplicationServices.Alarms
{
    public interface IEventAppenderFactory
    {
        IEventAppender Create(IProject project);
    }
}
