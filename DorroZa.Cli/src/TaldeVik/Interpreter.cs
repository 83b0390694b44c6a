/*
 * Creates TaldeVik sessions using the configured traffic-logging flag. When setting up a host, it
 * first sends "no interactive" and then "show version", and reads the version from that reply.
 * Each reply line is collected and matched against a TaldeVik banner pattern, then against a NeOS
 * one, and a later match overwrites an earlier one. If no line matches, a CommandErrorException
 * carries every collected line.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Threading;
using DorroZa.Cli.Client;
using DorroZa.Cli.Commands.Exceptions;

namespace DorroZa.Cli.TaldeVik
{
  using Common;

  /// <summary>
  /// Interpreter for TaldeVik and NeOS devices; reads the version from the output of "show version".
  /// </summary>
  public class Interpreter : InterpreterBase
  {
    /// <summary>
    /// Case-insensitive. It captures the run of non-whitespace after the "TaldeVik v" banner text,
    /// so a line ending "TaldeVik v7.1.2 build" yields "7.1.2".
    /// </summary>
    private static readonly Regex s_rxTaldeVikVersionOutput = new Regex( @"\\\\\/ Velnotix TaldeVik v(?<version>[^\s]+)",
                                                                  RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline );
    /// <summary>
    /// Tried only on lines where the TaldeVik pattern failed, with the same capture rule.
    /// </summary>
    private static readonly Regex s_rxNeOSVersionOutput = new Regex(@"DRAVEVIO NEOS v(?<version>[^\s]+)",
                                                                RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);

    private readonly Client.ISessionFactory m_sessionFactory;
    private readonly IConfiguration m_configuration;

    public Interpreter( Client.ISessionFactory sessionFactory, IConfiguration configuration )
    {
      if ( sessionFactory == null )
      {
        throw new ArgumentNullException( "sessionFactory" );
      }

      if ( configuration == null )
      {
        throw new ArgumentNullException( "configuration" );
      }

      m_sessionFactory = sessionFactory;
      m_configuration = configuration;
    }

    protected override ISession CreateSession()
    {
      // Only the logging flag is passed, and it is read again at each session creation.
      return m_sessionFactory.Create( m_configuration.EmitCliTrafficToLog );
    }

    protected override Version TurnOffInteractivePromptAndGetVersion( string hostName )
    {
      // Switch off interactivity
      Execute( hostName, session => session.SendCommand("no interactive"), CancellationToken.None, "no interactive" );

      Version version = null;
      // Kept so that a failed parse can report the whole reply.
      var versionOutput = new List<string>();
      Execute( hostName, session => session.SendCommand( "show version" ), CancellationToken.None,
               line => {
                          versionOutput.Add( line );
                          Match match = s_rxTaldeVikVersionOutput.Match( line );
                          if ( match.Success )
                          {
                            // Only the captured token reaches Version.Parse, and a later matching
                            // line replaces this value.
                            version = Version.Parse( match.Groups["version"].Value );
                          }
                          else
                          {
                            match = s_rxNeOSVersionOutput.Match(line);
                            if (match.Success)
                            {
                              version = Version.Parse(match.Groups["version"].Value);
                            }
                          }
                        }
               );
      // Still null here means that no line matched either pattern.
      if ( version == null )
      {
        throw new CommandErrorException( "Failed to interpret version from CLI output.", versionOutput );
      }

      return version;
    }
  }
}
