/*
 * High-level CLI session contract: connect with credentials, send command text with optional
 * format arguments, read output one CliOutputLine at a time, and report the current IContext.
 */
using System;
using System.Net;
using System.Threading;

namespace DorroZa.Cli.Client
{
    public interface ISession: IDisposable
    {
        void Connect(CancellationToken cancellationToken, string hostName, string userName, string password);
        void Disconnect();
        bool IsConnected { get; }
        IPAddress HostAddress { get; }
        IContext CurrentContext { get; }
        CliOutputLine ReadLine(CancellationToken cancellationToken);
        void SendCommand(string commandText, params object[] args);
        void SendCommand(string commandText);
    }
}
