/*
 * Runs a list of command lines in order through the default Exec, pairing each line with its
 * output. The list is copied at construction. ToList runs every line inside Execute, and the first
 * failing line stops the rest.
 */
using System.Collections.Generic;
using System.Linq;
using DorroZa.Cli.Commands.Dto;

namespace DorroZa.Cli.Commands
{
  public class GenericCommand : Command<IList<CommandOutput>>
  {
    private readonly IList<string> m_commands;

    public IEnumerable<string> Commands
    {
      get { return m_commands; }
    }

    public GenericCommand( IEnumerable<string> commands )
    {
      if ( commands == null )
      {
        throw new System.ArgumentNullException( "commands" );
      }

      m_commands = commands.ToList();
    }

    public override IList<CommandOutput> Execute()
    {
      return m_commands.Select( command => new CommandOutput( command, Exec( command ) ) ).ToList();
    }
  }
}
