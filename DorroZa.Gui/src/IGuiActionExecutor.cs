/*
 * Runs an action together with a message meant for the case where that action throws.
 */
using System;

namespace DorroZa.Gui
{
    public interface IGuiActionExecutor
    {
        void ExecuteSafely(string messageOnExceptions, Action action);
    }
}
