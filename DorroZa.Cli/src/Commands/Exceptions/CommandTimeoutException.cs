/*
 * Raised when reading a command's reply is cancelled, carrying the lines gathered until then.
 */
using System.Collections.Generic;
using System.Linq;

namespace DorroZa.Cli.Commands.Exceptions
{
  public class CommandTimeoutException : ExceptionWithOutput
  {
    public CommandTimeoutException( IEnumerable<string> output )
      : base( "Command timed out.", output.ToArray() )
    {
    }
  }
}
