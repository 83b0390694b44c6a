/*
 * Wraps one parameterless action, exposed through Execute, so it can be stored and invoked later.
 */
using System;

namespace DorroZa.ApplicationServices.CommandRunner
{
    internal class BufferedCommand
    {
        public BufferedCommand(Action execute)
        {
            Execute = execute;
        }

        public Action Execute { get; }
    }
}
