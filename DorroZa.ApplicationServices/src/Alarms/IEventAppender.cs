/*
 * Declares a sink that takes one Event per call; the @ prefix lets the C# keyword serve as the
 * parameter name.
 */
using DorroZa.Models;

namespace DorroZa.ApplicationServices.Alarms
{
    public interface IEventAppender
    {
        void Append(Event @event);
    }
}
