/*
 * Sends command lines over an ISession and collects the text lines that come back until a context
 * prompt ends the reply. It can check the session's current context path before sending and after
 * the reply. Initialize must run first, storing the OS version, session and cancellation token
 * that every helper uses; CheckSession rejects use before that. Each read waits on the caller's
 * token linked with a per-call timeout. Cancellation or end of stream becomes an exception
 * carrying the lines read so far. Nested commands run through Exec(ICommand) share the same state,
 * which the context navigation helpers rely on.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using DorroZa.Cli.TaldeVik.Commands.Internal;
using log4net;
using DorroZa.Cli.Client;
using DorroZa.Cli.Commands.Exceptions;

namespace DorroZa.Cli
{
  public abstract class CommandBase : ICommandBase
  {
    protected ISession Session { get; private set; }
    protected Common.Version OsVersion { get; private set; }
    /// <summary>
    /// Stays the default token, which never cancels, until Initialize sets it; it is linked into
    /// every read and handed to nested commands.
    /// </summary>
    private CancellationToken m_cancellationToken;
    /// <summary>
    /// One minute. Used by every Exec overload that takes no timeout, by ExecPossiblyExpectEof and
    /// by the EndContext overloads without a timeout.
    /// </summary>
    protected TimeSpan DefaultWaitTime { get; } = TimeSpan.FromMinutes( 1 );

    /// <summary>
    /// Explicit interface implementation, so it is reachable only through ICommandBase. Both
    /// osVersion and session must be non-null, and a non-null Session is what CheckSession treats
    /// as initialized.
    /// </summary>
    void ICommandBase.Initialize( Common.Version osVersion, ISession session, CancellationToken cancellationToken )
    {
      if ( osVersion == null )
      {
        throw new ArgumentNullException( "osVersion" );
      }

      if ( session == null )
      {
        throw new ArgumentNullException( "session" );
      }

      OsVersion = osVersion;
      Session = session;
      m_cancellationToken = cancellationToken;
    }

    private void CheckSession()
    {
      if ( Session == null )
      {
        throw new InvalidOperationException( "Command has not yet been initialized! See ICommandBase.Initialize(string, ISession)" );
      }
    }

    /// <summary>
    /// Throws InvariantException unless a current context exists and its Path equals path by
    /// ordinal comparison, so case and trailing slashes matter.
    /// </summary>
    protected void ContextMustBe( string path )
    {
      CheckSession();

      if ( Session.CurrentContext == null )
      {
        throw new InvariantException( this, "Current context is null." );
      }

      string actualPath = Session.CurrentContext.Path;
      if ( actualPath != path )
      {
        throw new InvariantException( this, string.Format( "Expected context path: {0}, but actual is {1}", path, actualPath ) );
      }
    }

    protected void CheckCancellation()
    {
      m_cancellationToken.ThrowIfCancellationRequested();
    }

    /// <summary>
    /// Same null-context check as ContextMustBe, but it fails when the Path does equal path.
    /// </summary>
    protected void ContextMustNotBe( string path )
    {
      CheckSession();

      IContext context = Session.CurrentContext;
      if ( context == null )
      {
        throw new InvariantException( this, "Current context is null." );
      }

      string actualPath = context.Path;
      if ( actualPath == path )
      {
        throw new InvariantException( this, string.Format( "Expected context other than path: {0}, but actual is {1}", path, actualPath ) );
      }
    }

    /// <summary>
    /// For commands expected to print nothing: even one text line left after the echo is dropped
    /// raises CommandErrorException holding those lines.
    /// </summary>
    protected void ExecNoOutput( string commandLine, string startContext = null, string endContext = null )
    {
      ExecNoOutputWithSpecificTimeout( DefaultWaitTime, commandLine, startContext, endContext );
    }
    
    protected void ExecNoOutputWithSpecificTimeout( TimeSpan timeout, string commandLine, string startContext = null, string endContext = null )
    {
      CheckSession();

      IList<string> output = Exec( timeout, commandLine, startContext, endContext );

      if ( output.Count > 0 )
      {
        throw new CommandErrorException( output );
      }
    }
    
    protected IList<string> Exec( string commandLine, string startContext = null, string endContext = null )
    {
      return Exec( DefaultWaitTime, commandLine, startContext, endContext );
    }

    protected IList<string> ExecWithSpecificTimeout( TimeSpan timeout, string commandLine, string startContext = null, string endContext = null )
    {
      return Exec( timeout, commandLine, startContext, endContext );
    }

    /// <summary>
    /// Core loop behind the public Exec overloads. It checks startContext, sends the line, gathers
    /// text lines until the ending prompt, then checks endContext.
    /// </summary>
    private IList<string> Exec( TimeSpan? timeout, string commandLine, string startContext = null, string endContext = null )
    {
      CheckSession();

      if ( commandLine == null )
      {
        throw new ArgumentNullException( "commandLine" );
      }

      if ( startContext != null )
      {
        ContextMustBe( startContext );
      }

      var result = new List<string>();

      bool hasSeenEndContext = false;

      try
      {
        Session.SendCommand( commandLine );

        // The linked token cancels when either the caller's token or the timeout fires; both
        // sources are disposed once reading stops.
        using ( var timeoutCancellationSource = timeout.HasValue ? new CancellationTokenSource( timeout.Value ) : new CancellationTokenSource() )
        using ( var linkedCancellationSource = CancellationTokenSource.CreateLinkedTokenSource( m_cancellationToken, timeoutCancellationSource.Token ) )
        {
          while ( !hasSeenEndContext )
          {
            CliOutputLine output = Session.ReadLine( linkedCancellationSource.Token );
            if ( output == null )
            {
              // A null line means the stream ended before the expected prompt; the partial output
              // travels with the exception.
              throw new CommandEofException( result );
            }
            // Text lines are output, lines with only a ContextPath are prompts, and a line with
            // neither is ignored while reading goes on.
            if ( output.Text != null )
            {
              // If first output is the command itself, it is 'echoed back', so skip it since it Execute-caller is not interested in it.
              if ( result.Count > 0 || output.Text != commandLine )
              {
                result.Add( output.Text );
              }
            }
            else if ( output.ContextPath != null )
            {
              // With endContext set, prompts for other paths are passed over. For example,
              // endContext "/a" reads past a "/a/b" prompt until one reports "/a". Without
              // endContext, the first prompt of any path ends the reply.
              if ( endContext != null )
              {
                if ( endContext == output.ContextPath )
                {
                  hasSeenEndContext = true;
                }
              }
              else
              {
                hasSeenEndContext = true;
              }
            }
          }
        }
      }
      catch ( TaskCanceledException )
      {
        // A TaskCanceledException from sending or reading is reported as CommandTimeoutException
        // with the lines read so far, whichever token caused it.
        throw new CommandTimeoutException( result );
      }

      // Rechecks the session's current context itself, so matching the prompt text alone is not
      // taken as proof.
      if ( endContext != null )
      {
        ContextMustBe( endContext );
      }

      return result;
    }

    /// <summary>
    /// Sends the line and reads nothing back; the context is checked only before sending.
    /// </summary>
    protected void ExecExpectEof( string commandLine, string startContext = null )
    {
      CheckSession();

      if ( commandLine == null )
      {
        throw new ArgumentNullException( "commandLine" );
      }

      if ( startContext != null )
      {
        ContextMustBe( startContext );
      }

      Session.SendCommand( commandLine );
    }

    /// <summary>
    /// Reads until end of stream or the first prompt of any path, whichever comes first, with the
    /// fixed default timeout. The gathered lines are used only to report a timeout.
    /// </summary>
    protected void ExecPossiblyExpectEof( string commandLine, string startContext = null )
    {
      CheckSession();

      if ( commandLine == null )
      {
        throw new ArgumentNullException( "commandLine" );
      }

      if ( startContext != null )
      {
        ContextMustBe( startContext );
      }

      var result = new List<string>();

      try
      {
        Session.SendCommand( commandLine );

        using ( var timeoutCancellationSource = new CancellationTokenSource( DefaultWaitTime ) )
        using ( var linkedCancellationSource = CancellationTokenSource.CreateLinkedTokenSource( m_cancellationToken, timeoutCancellationSource.Token ) )
        {
          while ( true )
          {
            CliOutputLine output = Session.ReadLine( linkedCancellationSource.Token );
            if ( output == null || output.ContextPath != null )
            {
              break;
            }
            // If first output is the command itself, it is 'echoed back', so skip it since it Execute-caller is not interested in it.
            if ( result.Count > 0 || output.Text != commandLine )
            {
              result.Add( output.Text );
            }
          }
        }
      }
      catch ( TaskCanceledException )
      {
        throw new CommandTimeoutException( result );
      }
    }


    /// <summary>
    /// Initialize must precede Execute. The nested command gets this command's OS version, session
    /// and token, so it reads the same stream.
    /// </summary>
    protected void Exec( ICommand command )
    {
      command.Initialize( OsVersion, Session, m_cancellationToken );
      command.Execute();
    }

    protected T Exec<T>( ICommand<T> command )
    {
      command.Initialize( OsVersion, Session, m_cancellationToken );
      return command.Execute();
    }

    /// <summary>
    /// These helpers each build one nested command and run it through Exec with this command's
    /// state.
    /// </summary>
    protected void GoToContext( string path )
    {
      Exec( new GoToContext( path ) );
    }


    protected void EndContext()
    {
      EndContext( DefaultWaitTime );
    }

    protected void EndContext( TimeSpan timeout )
    {
      Exec( new EndContext( timeout ) );
    }

    protected void EndContext( string path )
    {
      EndContext( path, DefaultWaitTime );
    }

    protected void EndContext( string path, TimeSpan timeout )
    {
      Exec( new EndContext( path, timeout ) );
    }

    protected IList<string> EndContextWithOutput()
    {
      return Exec( new EndContextWithOutput() );
    }

    protected void AbortContext( bool ignoreEndContext = false )
    {
      Exec( new AbortContext( ignoreEndContext ) );
    }

    protected void GoToContext( string path, string endContextPath )
    {
      Exec( new GoToContext( path, endContextPath ) );
    }

    protected void GoToContext( string path, string endContextPath, bool replaceSlash )
    {
      Exec( new GoToContext( path, endContextPath, replaceSlash ) );
    }

    protected IList<string> GoToContextWithOutput( string path )
    {
      return Exec( new GoToContextWithOutput( path ) );
    }
  }
}
