/*
 * Declares a registry of running commands. Commands are registered and unregistered, and can be
 * listed all together or by type. A flag with a change event reports whether a cancellable command
 * is running.
 */
using System;
using System.Collections.Generic;
using DorroZa.Common;

namespace DorroZa.ApplicationServices
{
    public interface IRunningCommands
    {
        void Register(ICommandBase command);
        void Unregister(ICommandBase command);
        IEnumerable<ICommandBase> CurrentRunningCommands { get; }
        IEnumerable<T> GetRunningCommandsOfType<T>()
            where T : ICommandBase;

        bool HasCancellableCommand { get; }
        event Action<IRunningCommands> HasCancellableCommandChanged;
    }
}
