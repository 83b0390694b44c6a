/*
 * Base classes for CLI commands: one returns nothing, the other returns a T.
 */
namespace DorroZa.Cli
{
  public abstract class Command : CommandBase, ICommand
  {
    protected Command()
    {
    }

    public abstract void Execute();
  }

  public abstract class Command<T> : CommandBase, ICommand<T>
  {
    protected Command()
    {
    }


    public abstract T Execute();
  }
}
