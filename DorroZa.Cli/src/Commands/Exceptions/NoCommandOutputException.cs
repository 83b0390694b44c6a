/*
 * Reports that a command produced no output, naming the command's full type name.
 */
using System;

namespace DorroZa.Cli.Commands.Exceptions
{
  public class NoCommandOutputException : Exception
  {
    public NoCommandOutputException( Type commandType )
      : base( string.Format( "Command {0} produced no output.", commandType.FullName ) )
    {
    }
  }
}
