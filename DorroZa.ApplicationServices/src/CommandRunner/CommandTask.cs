/*
 * Pairs a command with its not-yet-started executing task and owning context, and exposes a
 * completion source wrapper that lets Service cancel a caller's task without knowing its result
 * type.
 */
using System.Threading.Tasks;
using DorroZa.Common;

namespace DorroZa.ApplicationServices.CommandRunner
{
  internal abstract class CommandTask
  {
    public abstract TaskCompletionSourceWrapper TaskCompletionSource { get; }

    protected CommandTask(ICommandBase command, Task executingTask, ContextInformation contextInformation)
    {
      Command = command;
      ExecutingTask = executingTask;
      ContextInformation = contextInformation;
    }

    public ICommandBase Command { get; private set; }
    public Task ExecutingTask { get; private set; }
    public ContextInformation ContextInformation { get; private set; }
  }
}
