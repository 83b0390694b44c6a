/*
 * Pairs a command line with its output, copying the lines into a list on construction.
 */
using System.Collections.Generic;
using System.Linq;

namespace DorroZa.Cli.Commands.Dto
{
  public class CommandOutput
  {
    public CommandOutput( string command, IEnumerable<string> output )
    {
      Command = command;
      Output = output.ToList();
    }

    public string Command { get; }

    public IEnumerable<string> Output { get; }
  }
}
