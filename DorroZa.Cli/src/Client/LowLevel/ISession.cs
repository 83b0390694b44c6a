/*
 * Transport-level session contract that exposes raw read and write streams, the connected host's
 * address and name, and the user name used to log in.
 */
using System;
using System.IO;
using System.Net;
using System.Threading;

namespace DorroZa.Cli.Client.LowLevel
{
    public interface ISession : IDisposable
    {
        void Connect(CancellationToken cancellationToken, string hostName, string userName, string password);
        void Disconnect();
        bool IsConnected { get; }
        Stream ReadStream { get; }
        Stream WriteStream { get; }
        IPAddress HostAddress { get; }
        string Hostname { get; }
        string Username { get; }
    }
}
