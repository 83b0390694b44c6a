/*
 * Declares running CLI commands against a device: one command or several, with or without a typed
 * result per command, each built by a supplied factory and cancellable. InvalidateInterpreter
 * drops the per-device interpreter.
 */
using System;
using System.Threading;
using DorroZa.Cli;

namespace DorroZa.Services.Cli
{
    public interface IInterpreterService : IDisposable
    {
        void Execute(IDeviceReference deviceReference, CancellationToken cancellationToken, Func<ICommand> commandConstructor);
        T Execute<T>(IDeviceReference deviceReference, CancellationToken cancellationToken, Func<ICommand<T>> commandConstructor);
        void Execute(IDeviceReference deviceReference, CancellationToken cancellationToken, params Func<ICommand>[] commandConstructors);
        T[] Execute<T>(IDeviceReference deviceReference, CancellationToken cancellationToken, Func<ICommand<T>>[] commandConstructors);
        void InvalidateInterpreter(IDeviceReference deviceReference);
    }
}
