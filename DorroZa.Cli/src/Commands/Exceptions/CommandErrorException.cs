/*
 * Signals a failed command and carries its output lines. The second constructor adds a
 * caller-supplied explanation to the message and keeps it in ExtraInformation. A null explanation
 * is rejected with ArgumentNullException.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace DorroZa.Cli.Commands.Exceptions
{
  public class CommandErrorException : ExceptionWithOutput
  {
    public CommandErrorException( IEnumerable<string> output )
      : base( "Error in command.", output.ToArray() )
    {
    }

    public CommandErrorException( string extraInformation, IEnumerable<string> output )
      : base( string.Format( "Error in command. Extra information: {0}.", extraInformation ), output.ToArray() )
    {
      if ( extraInformation == null )
      {
        throw new ArgumentNullException( "extraInformation" );
      }

      ExtraInformation = extraInformation;
    }

    public string ExtraInformation { get; }
  }
}
