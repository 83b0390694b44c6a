/*
 * Raised when the stream ends mid-command, carrying the output lines read before that.
 */
using System.Collections.Generic;
using System.Linq;

namespace DorroZa.Cli.Commands.Exceptions
{
  public class CommandEofException : ExceptionWithOutput
  {
    public CommandEofException( IEnumerable<string> output )
      : base( "EOF detected in command.", output.ToArray() )
    {
    }
  }
}
