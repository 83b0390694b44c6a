using System;
using System.Linq;
using System.Threading;
using log4net;
using DorroZa.Cli.Client.LowLevel;
using DorroZa.Cli.Commands.Exceptions;
using DorroZa.Common;
using DorroZa.Cli.Commands;
using Version = DorroZa.Common.Version;

namespace DorroZa.Cli.Client
{
    /// <summary>
    /// Abstract class that handles common code between the TaldeVik and Fenbeza interpreters.
    /// </summary>
    public abstract class InterpreterBase : IInterpreter, IDisposable
    {
        protected InterpreterBase()
        {
            // The session is created on first use, so the virtual CreateSession is not called from
            // inside the constructor.
            m_session = new Lazy<ISession>(() => CreateSession());
        }

        public void Dispose()
        {
            // Disconnect runs before Dispose, so an open session is closed first.
            Disconnect();
            Session.Dispose();
        }

        public void Connect(CancellationToken cancellationToken, string hostName, string userName, string password)
        {
            if (hostName == null)
            {
                throw new ArgumentNullException("hostName");
            }
            if (userName == null)
            {
                throw new ArgumentNullException("userName");
            }
            if (password == null)
            {
                throw new ArgumentNullException("password");
            }

            // The Lazy is locked, not the session, and Execute holds the same lock, so connecting
            // and commands never run at once.
            lock (m_session)
            {
                if (Session.IsConnected)
                {
                    throw new InvalidOperationException("The interpreter is already connected.");
                }

                ConnectAndWaitForPrompt(cancellationToken, hostName, userName, password);

                //we use a try-catch as errors with the session should close the connection
                try
                {
                    // HostAddress is set only once the version has been read successfully.
                    OsVersion = TurnOffInteractivePromptAndGetVersion(hostName);
                    HostAddress = hostName;
                }
                catch
                {
                    // On a failure after login the connection is dropped, so a half-set-up session
                    // is never left open.
                    if(Session.IsConnected)
                    {
                        Session.Disconnect();
                    }
                    throw;
                }
            }
        }

        /// <summary>
        /// Sends a command and passes each text line to the callback until a prompt line signals
        /// that the CLI is ready again.
        /// </summary>
        protected void Execute(string hostName, Action<ISession> action, CancellationToken cancellationToken, Action<string> lineEmittedAction)
        {
            bool waitingForResponses = false;
            //send the command text
            action(Session);

            while (!waitingForResponses)
            {
                CliOutputLine line = Session.ReadLine(cancellationToken);
                //check the session for closure
                if (line == null)
                {
                    // A null line means the connection closed before the prompt came back.
                    throw new System.IO.IOException($"{hostName}: Server closed its end before we got a response.");
                }
                
                //stop checking the session (where we expect prompts) and move to the actual command output
                //when we get non-prompt text
                if (line.Text != null)
                {
                    lineEmittedAction(line.Text);
                }
                //CliOutputLine (ContextPath != null) objects indicate that the CLI is ready for more commands.
                else if (line.ContextPath != null)
                {
                    //We are done!
                    waitingForResponses = true;
                }
            } 
        }

        /// <summary>
        /// Sends a command and waits for the prompt. It fails if a text line matches none of
        /// the allowed lines; with no allowed lines given, every text line is accepted.
        /// </summary>
        protected void Execute(string hostName, Action<ISession> action, CancellationToken cancellationToken, params string[] allowedResponseLines)
        {
            bool badResponseReceived = false;
            bool waitingForResponses = false;
            //send the command text
            action(Session);

            while (!waitingForResponses && !badResponseReceived)
            {
                CliOutputLine line = Session.ReadLine(cancellationToken);
                //check the session for closure
                if (line == null)
                {
                    throw new System.IO.IOException($"{hostName}: Server closed its end before we got a response.");
                }

                //stop checking the session (where we expect prompts) and move to the actual command output
                //when we get non-prompt text
                if (line.Text != null && allowedResponseLines.Length > 0 && allowedResponseLines.All(allowedLineText => allowedLineText != line.Text))
                {
                    badResponseReceived = true;
                }
                //CliOutputLine (ContextPath != null) objects indicate that the CLI is ready for more commands.
                else if (line.ContextPath != null)
                {
                    //We are done!
                    waitingForResponses = true;
                }
            }

            if (badResponseReceived)
            {
                throw new System.IO.IOException($"{hostName}: Received an unexpected response.");
            }
        }

        /// <summary>
        /// This will attempt to connect given the provided address and credentials
        /// </summary>
        void ConnectAndWaitForPrompt(CancellationToken cancellationToken, string hostName, string userName, string password)
        {
            // No allowed lines are passed, so any login text counts and only the prompt ends the
            // wait.
            Execute(hostName, session =>
            {
                session.Connect(cancellationToken, hostName, userName, password);
            }, cancellationToken);
        }
        
        protected abstract ISession CreateSession();

        /// <summary>
        /// This connects the session, and turns off the CLIs 'interactive' commands where possible.
        /// </summary>
        /// <returns>The version of the device</returns>
        protected abstract Version TurnOffInteractivePromptAndGetVersion(string hostName);

        /// <summary>
        /// Disconnect from an established connection
        /// </summary>
        public void Disconnect()
        {
            // Does nothing when not connected, so it can be called again safely, for example from
            // Dispose.
            lock (m_session)
            {
                if(!IsConnected)
                {
                    return;
                }
                Session.Disconnect();
            }
        }

        /// <summary>
        /// Indicates if this instance is connected to a particular system
        /// </summary>
        public bool IsConnected
        {
            get
            {
                return Session.IsConnected;
            }
        }

        /// <summary>
        /// Runs the provided command
        /// </summary>
        /// <param name="commandConstructor">Function that builds the command.</param>
        /// <param name="cancellationToken">Used to cancel the cli command if there is some kind of deadlock</param>
        public void Execute(Func<ICommand> commandConstructor, CancellationToken cancellationToken)
        {
            // This is checked before the lock is taken, so the state can still change before the
            // command runs.
            if (!Session.IsConnected)
                throw new InvalidOperationException("Interpreter is not connected.");

            lock (m_session)
            {
                // The command is built under the lock, so the constructor runs serialized with
                // other commands too.
                ICommand command = commandConstructor();
                command.Initialize(OsVersion, Session, cancellationToken);
                command.Execute();
            }
        }

        /// <summary>
        /// Runs the provided command
        /// </summary>
        /// <typeparam name="T">Return type of the command</typeparam>
        /// <param name="commandConstructor">Function that builds the command.</param>
        /// <param name="cancellationToken">Used to cancel the cli command if there is some kind of deadlock</param>
        public T Execute<T>(Func<ICommand<T>> commandConstructor, CancellationToken cancellationToken)
        {
            // This is checked before the lock is taken, so the state can still change before the
            // command runs.
            if (!Session.IsConnected)
                throw new InvalidOperationException("Interpreter is not connected.");

            lock (m_session)
            {
                ICommand<T> command = commandConstructor();
                command.Initialize(OsVersion, Session, cancellationToken);
                return command.Execute();
            }
        }

        /// <summary>
        /// To make sure we only have a single connection for each interpreter
        /// </summary>
        private readonly Lazy<ISession> m_session;
        private ISession Session
        {
            get
            {
                return m_session.Value;
            }
        }
        public string HostAddress { get; private set; }

        /// <summary>
        /// Null until Connect has succeeded; every command gets it when it is initialised.
        /// </summary>
        public Version OsVersion { get; private set; }
    }
}
