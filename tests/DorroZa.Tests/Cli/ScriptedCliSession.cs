using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using DorroZa.Cli;
using DorroZa.Cli.Client;
using Xunit;

namespace DorroZa.Tests.Cli
{
    /// <summary>
    /// A CLI session that answers each command with canned device output: every step names the
    /// command the device expects next, the lines it prints and the context of the prompt after
    /// them (null: the device closes the connection).
    /// </summary>
    public class ScriptedCliSession : ISession, global::DorroZa.Cli.TaldeVik.Client.ISessionFactory, global::DorroZa.Cli.Fenbeza.Client.ISessionFactory
    {
        private readonly Queue<Step> m_steps = new Queue<Step>();
        private readonly Queue<CliOutputLine> m_pending = new Queue<CliOutputLine>();
        private bool m_fenbeza;
        private System.Exception m_failure;

        private class Step
        {
            public string Command;
            public string Context;
            public string[] Output;
        }

        public List<string> Sent { get; } = new List<string>();

        public ScriptedCliSession Expect(string command, string context, params string[] output)
        {
            m_steps.Enqueue(new Step { Command = command, Context = context, Output = output });
            return this;
        }

        /// <summary>
        /// Silent steps written "command => context", the way a set command's dialogue reads.
        /// </summary>
        public ScriptedCliSession ExpectSilent(params string[] steps)
        {
            foreach (var step in steps)
            {
                var parts = step.Split(new[] { " => " }, StringSplitOptions.None);
                Expect(parts[0], parts[1]);
            }
            return this;
        }

        /// <summary>The login banner and the two commands TaldeVik.Interpreter sends on connect.</summary>
        public ScriptedCliSession TaldeVikLogin(string version)
        {
            return Expect("no interactive", "/", "no interactive")
                .Expect("show version", "/", @"  \\/ Velnotix TaldeVik v" + version + " build 7");
        }

        /// <summary>The banner Fenbeza.Interpreter reads its version from on connect.</summary>
        public ScriptedCliSession FenbezaLogin(string version)
        {
            m_fenbeza = true;
            return Expect("help", "/", "Command Line Interface (CLI) v" + version, "Commands: get set apply revert");
        }

        public void AssertAllSent()
        {
            if (m_failure != null)
                throw m_failure;
            Assert.Empty(m_steps);
        }

        public IContext CurrentContext { get; private set; }

        public bool IsConnected { get; private set; }

        public IPAddress HostAddress => IPAddress.Loopback;

        public void Connect(CancellationToken cancellationToken, string hostName, string userName, string password)
        {
            IsConnected = true;
            m_pending.Enqueue(new CliOutputLine { Text = "Welcome" });
            m_pending.Enqueue(new CliOutputLine { ContextPath = "/" });
        }

        public void Disconnect()
        {
            IsConnected = false;
        }

        public void Dispose()
        {
        }

        public CliOutputLine ReadLine(CancellationToken cancellationToken)
        {
            if (m_pending.Count == 0)
                return null;
            var line = m_pending.Dequeue();
            if (line.ContextPath != null)
                CurrentContext = new Context(line.ContextPath);
            return line;
        }

        public void SendCommand(string commandText, params object[] args)
        {
            SendCommand(string.Format(commandText, args));
        }

        public void SendCommand(string commandText)
        {
            Sent.Add(commandText);
            // After the first wrong command the script is off track: report that one again
            // rather than the clean-up commands that follow it.
            if (m_failure != null)
                throw m_failure;
            var step = m_steps.Count > 0 ? m_steps.Dequeue() : null;
            if (step == null || step.Command != commandText)
            {
                m_failure = new Xunit.Sdk.XunitException($"Device expected '{step?.Command}' but got '{commandText}'");
                throw m_failure;
            }
            foreach (var text in step.Output)
                m_pending.Enqueue(new CliOutputLine { Text = text });
            if (step.Context != null)
                m_pending.Enqueue(new CliOutputLine { ContextPath = step.Context });
        }

        ISession global::DorroZa.Cli.TaldeVik.Client.ISessionFactory.Create(bool emitCliTrafficToLog)
        {
            return this;
        }

        ISession global::DorroZa.Cli.Fenbeza.Client.ISessionFactory.Create(bool emitCliTrafficToLog)
        {
            return this;
        }

        /// <summary>
        /// Connects a TaldeVik (or Fenbeza) interpreter over this session, as the program's interpreter
        /// service does, and runs one command.
        /// </summary>
        public T Run<T>(Func<ICommand<T>> command)
        {
            using (var interpreter = Connect())
                return interpreter.Execute(command, CancellationToken.None);
        }

        public void Run(Func<ICommand> command)
        {
            using (var interpreter = Connect())
                interpreter.Execute(command, CancellationToken.None);
        }

        private IInterpreter Connect()
        {
            var interpreter = m_fenbeza
                ? (IInterpreter)new global::DorroZa.Cli.Fenbeza.Interpreter(this, new Configuration())
                : new global::DorroZa.Cli.TaldeVik.Interpreter(this, new Configuration());
            interpreter.Connect(CancellationToken.None, "127.0.0.1", "admin", "admin");
            return interpreter;
        }
    }
}
