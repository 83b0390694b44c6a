/*
 * Opens an SSH shell over TCP with libssh2 and exposes it as an SshStream. Connect builds the
 * socket, session and channel in locals and drives each non-blocking libssh2 step by retrying on
 * EAGAIN. It copies these objects into fields only after every step has succeeded; on failure it
 * frees whatever was created and rethrows. Disconnect frees the channel and the session. A
 * non-zero m_channel is the only marker of being connected.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Linq;

namespace DorroZa.Cli.Client.LowLevel
{
    public class Session : ISession, IDisposable
    {
        private IntPtr m_session = IntPtr.Zero;
        private IntPtr m_channel = IntPtr.Zero;
        private Socket m_socket;
        private SshStream m_stream;

        /// <summary>
        /// libssh2_init runs once for the type, before any Session instance exists.
        /// </summary>
        static Session()
        {
            LibSsh2.libssh2_init(0);
        }

        public Session()
        {
        }

        /// <summary>
        /// Disposal is just Disconnect, so disposing a disconnected session does nothing.
        /// </summary>
        public void Dispose()
        {
            Disconnect();
        }

        public void Connect(CancellationToken cancellationToken, string host, string username, string password)
        {
            // A second Connect on a connected session returns silently without comparing host or
            // credentials.
            if (m_channel != IntPtr.Zero)
                return;

            Socket socket = null;
            IntPtr session = IntPtr.Zero;
            IntPtr channel = IntPtr.Zero;
            // Records that the handshake completed, so the cleanup path sends a disconnect message
            // only to a peer that has handshaken.
            var handshake = false;

            try
            {
                socket = new Socket(SocketType.Stream, ProtocolType.Tcp);
                socket.Connect(host, 22);

                session = LibSsh2.libssh2_session_init();
                if (session == IntPtr.Zero)
                    throw new ApplicationException("Failed to initialize libssh2 session.");

                // In non-blocking mode each libssh2 call returns EAGAIN instead of waiting. The
                // loops below retry after ChannelUtils.Wait, which also receives the cancellation
                // token.
                LibSsh2.libssh2_session_set_blocking(session, 0);
                using (var evt = new AutoResetEvent(false))
                {
                    int rc;
                    while ((rc = LibSsh2.libssh2_session_handshake(session, socket.Handle.ToInt32())) == (int)LibSsh2.ErrorCodes.EAGAIN)
                        ChannelUtils.Wait(socket, session, evt, cancellationToken);
                    SshException.ThrowOnError(session, rc);
                    handshake = true;

                    while ((rc = LibSsh2.libssh2_userauth_password(session, username, password)) == (int)LibSsh2.ErrorCodes.EAGAIN)
                        ChannelUtils.Wait(socket, session, evt, cancellationToken);
                    SshException.ThrowOnError(session, rc);

                    // A failed channel open returns a null pointer, so the code comes from
                    // libssh2_session_last_errno. Only EAGAIN keeps the loop going; any other code
                    // breaks out and is thrown below.
                    while ((channel = LibSsh2.libssh2_channel_open_session(session)) == IntPtr.Zero)
                    {
                        rc = LibSsh2.libssh2_session_last_errno(session);
                        if (rc != (int)LibSsh2.ErrorCodes.EAGAIN)
                            break;

                        ChannelUtils.Wait(socket, session, evt, cancellationToken);
                    }
                    if (channel == IntPtr.Zero)
                        SshException.ThrowOnError(session, rc);

                    // A pseudo-terminal is requested on the channel before the shell is started.
                    while ((rc = LibSsh2.libssh2_channel_request_pty(channel, "xterm")) == (int)LibSsh2.ErrorCodes.EAGAIN)
                        ChannelUtils.Wait(socket, session, evt, cancellationToken);
                    SshException.ThrowOnError(session, rc);

                    while ((rc = LibSsh2.libssh2_channel_shell(channel)) == (int)LibSsh2.ErrorCodes.EAGAIN)
                        ChannelUtils.Wait(socket, session, evt, cancellationToken);
                    SshException.ThrowOnError(session, rc);
                }

                // Success at this point, assign to members
                LibSsh2.libssh2_session_set_blocking(session, 0);

                m_socket = socket;
                m_session = session;
                m_channel = channel;
                m_stream = new SshStream(m_socket, m_session, m_channel);

                Username = username;
                Hostname = host;
                // The first address DNS returns for the host, or null if it returns none.
                HostAddress = System.Net.Dns.GetHostAddresses(host).FirstOrDefault();
            }
            catch
            {
                // Rethrow Exception after one of these failures.
                // If there's a session pointer, we need to make sure to set the session to blocking before disposing
                if (session != IntPtr.Zero)
                {
                    LibSsh2.libssh2_session_set_blocking(session, 1);
                }

                // If there's a channel pointer, we need to dispose the channel
                if (channel != IntPtr.Zero)
                {
                    // The disconnect message goes out only after a finished handshake. The channel
                    // is closed and freed either way, before the session itself is freed.
                    if (handshake)
                        LibSsh2.libssh2_session_disconnect(session, "Bye bye");

                    LibSsh2.libssh2_channel_close(channel);
                    LibSsh2.libssh2_channel_free(channel);
                }

                // Cleanup session pointer
                if (session != IntPtr.Zero)
                {
                    LibSsh2.libssh2_session_free(session);
                }

                socket?.Dispose();
                throw;
            }
        }


        public void Disconnect()
        {
            // Nothing to do if we are not connected
            if (m_channel == IntPtr.Zero)
                return;

            // close the socket
            m_socket.Close();

            // and make sure we release any resources
            LibSsh2.libssh2_channel_free(m_channel);
            // The channel is freed before the session it belongs to.
            LibSsh2.libssh2_session_free(m_session);

            // make sure we capture that we are now disconnected
            m_channel = IntPtr.Zero;
            // Clearing these fields makes IsConnected false and lets a later Disconnect or Dispose
            // return early. ReadStream and WriteStream become null.
            m_session = IntPtr.Zero;
            m_socket = null;
            m_stream = null;

            Username = null;
            Hostname = null;
            HostAddress = null;
        }


        public bool IsConnected => m_channel != IntPtr.Zero; 

        /// <summary>
        /// Both properties return the same SshStream object, so reads and writes share one channel.
        /// </summary>
        public System.IO.Stream ReadStream => m_stream;

        public System.IO.Stream WriteStream => m_stream;

        public IPAddress HostAddress { get; private set; } = null;

        public string Hostname { get; private set; } = null;

        public string Username { get; private set; } = null;
    }
}
