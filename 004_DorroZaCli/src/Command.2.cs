namespace DorroZa.Cli
{
  /// <summary>
  /// Base for commands that return a result of type T; initialize before calling Execute.
  /// </summary>
  public abstract class Command<T> : CommandBase, ICommand<T>
  {
    protected Command()
    {
    }


    public abstract T Execute();
  }
}
