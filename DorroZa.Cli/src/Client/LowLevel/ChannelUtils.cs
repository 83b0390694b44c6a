/*
 * Blocks until the socket is ready in the direction or directions that libssh2 reports its session
 * is blocked on, or until the token is cancelled. On Unix the socket is polled in a loop. On other
 * platforms the socket is bound to the given event with WSAEventSelect, and the thread waits on
 * that event and on the token's wait handle. Both paths return false when libssh2 reports no
 * blocked direction or when cancellation ends the wait.
 */
using System;
using System.ComponentModel;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Threading;

namespace DorroZa.Cli.Client.LowLevel
{
    public static class ChannelUtils
    {
        /// <summary>
        /// Winsock FD_* network event bits. FdAllEvents is the OR of the ten single bits, 0x001
        /// through 0x200, which gives 0x3FF.
        /// </summary>
        [Flags]
        internal enum AsyncEventBits
        {
            // None
            FdNone = 0,
            // Want to read
            FdRead = 0x01,
            // Want to write
            FdWrite = 0x02,
            // Out of band
            FdOob = 0x04,
            // Accept connections
            FdAccept = 0x08,
            // Connect done
            FdConnect = 0x10,
            // Shutdown/close
            FdClose = 0x20,
            // Socket QOS changed
            FdQos = 0x40,
            // Socket group QOS changed
            FdGroupQos = 0x80,
            // Routing interface changed
            FdRoutingInterfaceChange = 0x100,
            // Address list changed
            FdAddressListChange = 0x200,
            // All events
            FdAllEvents = 0x3FF
        }

        /// <summary>
        /// SetLastError lets a failed call's error code be read through Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("Ws2_32.dll", SetLastError = true)]
        internal static extern SocketError WSAEventSelect([In] IntPtr socketHandle, [In] SafeHandle @event, [In] AsyncEventBits networkEvents);


        public static bool WaitNoThrow(Socket socket, IntPtr session, AutoResetEvent @event, CancellationToken cancellationToken)
        {
            return Environment.OSVersion.Platform == PlatformID.Unix
                ? WaitNoThrowLinux(socket, session, cancellationToken)
                : WaitNoThrowWindows(socket, session, @event, cancellationToken);
        }

        /// <summary>
        /// Throws OperationCanceledException only when the token was cancelled. A false result from
        /// having no blocked direction returns quietly.
        /// </summary>
        public static void Wait(Socket socket, IntPtr session, AutoResetEvent @event, CancellationToken cancellationToken)
        {
            if (!WaitNoThrow(socket, session, @event, cancellationToken))
                cancellationToken.ThrowIfCancellationRequested();
        }

        private static bool WaitNoThrowLinux(Socket socket, IntPtr session, CancellationToken cancellationToken)
        {
            var directions = LibSsh2.libssh2_session_block_directions(session);
            var readRequested = (directions & LibSsh2.BlockDirections.READ) != 0;
            var writeRequested = (directions & LibSsh2.BlockDirections.WRITE) != 0;

            // When libssh2 is not waiting on either direction there is nothing to wait for.
            if (!readRequested && !writeRequested)
                return false;

            do
            {
                // Each Poll waits at most 10 microseconds, so this loop spins and checks the token
                // between rounds.
                if (readRequested && socket.Poll(10, SelectMode.SelectRead))
                    return true;
                if (writeRequested && socket.Poll(10, SelectMode.SelectWrite))
                    return true;
                // An error condition on the socket also ends the wait with true.
                if (socket.Poll(10, SelectMode.SelectError))
                    return true;
            } while (!cancellationToken.IsCancellationRequested);

            return false;
        }

        private static bool WaitNoThrowWindows(Socket socket, IntPtr session, AutoResetEvent @event, CancellationToken cancellationToken)
        {
            var directions = LibSsh2.libssh2_session_block_directions(session);
            var readRequested = (directions & LibSsh2.BlockDirections.READ) != 0;
            var writeRequested = (directions & LibSsh2.BlockDirections.WRITE) != 0;

            if (!readRequested && !writeRequested)
                return false;

            // FdClose is always requested so that a closing connection also signals the event.
            var eventBits = AsyncEventBits.FdClose;
            if (readRequested)
                eventBits |= AsyncEventBits.FdRead;
            if (writeRequested)
                eventBits |= AsyncEventBits.FdWrite;

            // If registration fails, the Winsock error code is raised as a Win32Exception.
            if (WSAEventSelect(socket.Handle, @event.SafeWaitHandle, eventBits) != SocketError.Success)
                throw new Win32Exception(Marshal.GetLastWin32Error());

            // Index 0 means the socket event fired. Index 1 means the token was cancelled.
            var i = WaitHandle.WaitAny(new WaitHandle[] {@event, cancellationToken.WaitHandle});
            // Removes the event registration so later socket activity does not leave the event
            // signalled for the next wait.
            WSAEventSelect(socket.Handle, @event.SafeWaitHandle, AsyncEventBits.FdNone);

            return i == 0;
        }
    }
}
