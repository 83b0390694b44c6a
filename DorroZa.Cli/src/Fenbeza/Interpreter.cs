/*
 * Creates sessions through the injected factory, passing the configured logging flag. After login
 * it sends help and scans every output line for a CLI version banner until the prompt returns. If
 * several lines match, the last one wins; its two-part version gets ".0" appended before
 * Version.Parse. If no line matches, it throws CommandErrorException carrying all collected lines.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using System.Threading;
using DorroZa.Cli.Client;
using DorroZa.Cli.Commands.Exceptions;
using DorroZa.Common;
using Version = DorroZa.Common.Version;

namespace DorroZa.Cli.Fenbeza
{
    public class Interpreter : InterpreterBase
    {
        private readonly Client.ISessionFactory m_sessionFactory;
        private readonly IConfiguration m_configuration;

        public Interpreter(Client.ISessionFactory sessionFactory, IConfiguration configuration)
        {
            if (sessionFactory == null)
            {
                throw new ArgumentNullException("sessionFactory");
            }
            if (configuration == null)
            {
                throw new ArgumentNullException("configuration");
            }

            m_sessionFactory = sessionFactory;
            m_configuration = configuration;
        }

        protected override ISession CreateSession()
        {
            return m_sessionFactory.Create(emitCliTrafficToLog: m_configuration.EmitCliTrafficToLog);
        }

        protected override Version TurnOffInteractivePromptAndGetVersion(string hostName)
        {
            Version version = null;

            var versionOutput = new List<string>();
            // The line-callback Execute overload passes every text line to the lambda and stops
            // only at a prompt; CancellationToken.None means this read cannot be cancelled.
            Execute(hostName, session =>
            {
                session.SendCommand("help");
            }, CancellationToken.None, line =>
            {
                versionOutput.Add(line);
                Match versionMatch = s_rxVersionOutput.Match(line);
                if (versionMatch.Success)
                {
                    // For example, a line containing "Command Line Interface (CLI) v2.15" yields
                    // "2.15.0" for parsing.
                    version = Version.Parse(versionMatch.Groups["version"].Value + ".0");
                }
            });

            if (version == null)
            {
                throw new CommandErrorException("Failed to interpret version from CLI output.", versionOutput);
            }

            return version;
        }

        /// <summary>
        /// IgnoreCase accepts any letter case, and \s+ lets any run of whitespace separate the
        /// words; Singleline changes nothing here because the pattern has no dot.
        /// </summary>
        private static readonly Regex s_rxVersionOutput = new Regex(@"Command\s+Line\s+Interface\s+\(CLI\)\s+v(?<version>[0-9]+\.[0-9]+)",
            RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.Singleline);
    }
}
