/*
 * Links a simulated command class to the CLI command type it simulates. The constructor rejects a
 * null type, so CommandType is never null.
 */
using System;

namespace DorroZa.Simulator.SimulatedCommands
{
    [AttributeUsage(AttributeTargets.Class)]
    public class SimulatesAttribute : Attribute
    {
        public SimulatesAttribute(Type commandType)
        {
            if (commandType == null)
            {
                throw new ArgumentNullException(nameof(commandType));
            }

            CommandType = commandType;
        }

        public Type CommandType { get; }
    }
}
