/*
 * Wraps the libssh2 functions an SSH terminal client needs: creating a session, the handshake over
 * an already connected socket, and password login. It also covers opening a channel with a
 * pseudo-terminal and a shell, reading and writing its data stream, and closing and freeing
 * everything. Private externs keep the C signatures, and public methods fill in fixed defaults and
 * turn strings into the pointer and length pairs C expects. Every handle is a raw IntPtr owned by
 * the caller and released through the matching close, disconnect and free calls here. In
 * non-blocking mode a call returns ErrorCodes.EAGAIN, and libssh2_session_block_directions tells
 * which socket direction to wait on before retrying.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace DorroZa.Cli.Client.LowLevel
{
    /// <summary>
    /// Calls into the native libssh2 library (libssh2.dll on Windows, libssh2.so from libssh2-1 on
    /// Linux). The names without "_ex" are macros in libssh2.h; here they hand on to the "_ex"
    /// functions with the defaults those macros use.
    /// </summary>
    internal static class LibSsh2
    {
        /// <summary>
        /// Given without a file extension so the same name loads each platform's own library file.
        /// </summary>
        private const string Library = "libssh2";

        /// <summary>
        /// Both bits may be set at once, meaning the session waits for the socket to become both
        /// readable and writable.
        /// </summary>
        [Flags]
        public enum BlockDirections
        {
            // LIBSSH2_SESSION_BLOCK_INBOUND
            READ = 0x0001,
            // LIBSSH2_SESSION_BLOCK_OUTBOUND
            WRITE = 0x0002
        }

        /// <summary>
        /// Only the code callers compare against; other negative results stay plain ints.
        /// </summary>
        public enum ErrorCodes
        {
            // LIBSSH2_ERROR_EAGAIN: a non-blocking call would have blocked
            EAGAIN = -37
        }

        /// <summary>
        /// A 2 MiB window and 32 KiB packets, the values libssh2.h passes for
        /// libssh2_channel_open_session.
        /// </summary>
        private const uint ChannelWindowDefault = 2 * 1024 * 1024;
        private const uint ChannelPacketDefault = 32768;
        /// <summary>
        /// SSH_DISCONNECT_BY_APPLICATION from the SSH transport protocol, the reason the
        /// libssh2_session_disconnect macro sends.
        /// </summary>
        private const int DisconnectByApplication = 11;

        [DllImport(Library)]
        public static extern int libssh2_init(int flags);

        [DllImport(Library)]
        private static extern IntPtr libssh2_session_init_ex(IntPtr alloc, IntPtr free, IntPtr realloc, IntPtr @abstract);

        /// <summary>
        /// Zero pointers select libssh2's own allocators and no abstract pointer, as the
        /// libssh2_session_init macro does.
        /// </summary>
        public static IntPtr libssh2_session_init()
        {
            return libssh2_session_init_ex(IntPtr.Zero, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero);
        }

        /// <summary>
        /// A blocking value of 0 makes later calls return EAGAIN instead of waiting on the socket;
        /// any other value blocks.
        /// </summary>
        [DllImport(Library)]
        public static extern void libssh2_session_set_blocking(IntPtr session, int blocking);

        [DllImport(Library)]
        public static extern BlockDirections libssh2_session_block_directions(IntPtr session);

        // libssh2_socket_t is an int on Linux and a SOCKET (pointer sized) on Windows.
        [DllImport(Library, EntryPoint = "libssh2_session_handshake")]
        private static extern int libssh2_session_handshake_fd(IntPtr session, int socket);

        [DllImport(Library, EntryPoint = "libssh2_session_handshake")]
        private static extern int libssh2_session_handshake_socket(IntPtr session, IntPtr socket);

        /// <summary>
        /// Picks the entry point by platform so the socket is passed at its native width. On Unix
        /// it is a 4-byte int, and on 64-bit Windows an 8-byte SOCKET widened from the int, e.g.
        /// handle 1234 becomes IntPtr 1234. The handle therefore has to fit in an int.
        /// </summary>
        public static int libssh2_session_handshake(IntPtr session, int socket)
        {
            return Environment.OSVersion.Platform == PlatformID.Unix
                ? libssh2_session_handshake_fd(session, socket)
                : libssh2_session_handshake_socket(session, new IntPtr(socket));
        }

        [DllImport(Library)]
        private static extern int libssh2_userauth_password_ex(IntPtr session, byte[] username, uint usernameLength, byte[] password, uint passwordLength, IntPtr passwordChangeCallback);

        /// <summary>
        /// The lengths are UTF-8 byte counts, not character counts, so a password containing "é" (2
        /// bytes) is sent whole. No password-change callback is registered.
        /// </summary>
        public static int libssh2_userauth_password(IntPtr session, string username, string password)
        {
            var user = Encoding.UTF8.GetBytes(username);
            var pass = Encoding.UTF8.GetBytes(password);
            return libssh2_userauth_password_ex(session, user, (uint)user.Length, pass, (uint)pass.Length, IntPtr.Zero);
        }

        [DllImport(Library, CharSet = CharSet.Ansi)]
        private static extern IntPtr libssh2_channel_open_ex(IntPtr session, string channelType, uint channelTypeLength, uint windowSize, uint packetSize, IntPtr message, uint messageLength);

        /// <summary>
        /// Opens the standard "session" channel type; its character count equals its byte count
        /// because the name is ASCII.
        /// </summary>
        public static IntPtr libssh2_channel_open_session(IntPtr session)
        {
            const string type = "session";
            return libssh2_channel_open_ex(session, type, (uint)type.Length, ChannelWindowDefault, ChannelPacketDefault, IntPtr.Zero, 0);
        }

        [DllImport(Library)]
        public static extern int libssh2_session_last_errno(IntPtr session);

        [DllImport(Library)]
        private static extern int libssh2_session_last_error(IntPtr session, out IntPtr errorMessage, out int errorMessageLength, int wantBuffer);

        /// <summary>
        /// With wantBuffer 0 the message stays in libssh2's own buffer. It is therefore copied at
        /// once using the returned length and never freed here, and a zero pointer yields a null
        /// message. The return value is the error code itself.
        /// </summary>
        public static int libssh2_session_last_error(IntPtr session, out string errorMessage)
        {
            IntPtr message;
            int length;
            var rc = libssh2_session_last_error(session, out message, out length, 0);
            errorMessage = message == IntPtr.Zero ? null : Marshal.PtrToStringAnsi(message, length);
            return rc;
        }

        [DllImport(Library, CharSet = CharSet.Ansi)]
        private static extern int libssh2_channel_request_pty_ex(IntPtr channel, string term, uint termLength, IntPtr modes, uint modesLength, int width, int height, int widthPx, int heightPx);

        /// <summary>
        /// Asks for an 80x24 character terminal with no pixel size and no terminal modes. The term
        /// length counts chars, which matches the ANSI bytes only for ASCII names.
        /// </summary>
        public static int libssh2_channel_request_pty(IntPtr channel, string term)
        {
            return libssh2_channel_request_pty_ex(channel, term, (uint)term.Length, IntPtr.Zero, 0, 80, 24, 0, 0);
        }

        [DllImport(Library, CharSet = CharSet.Ansi)]
        private static extern int libssh2_channel_process_startup(IntPtr channel, string request, uint requestLength, IntPtr message, uint messageLength);

        /// <summary>
        /// The "shell" request with no message, as the libssh2_channel_shell macro sends it.
        /// </summary>
        public static int libssh2_channel_shell(IntPtr channel)
        {
            const string request = "shell";
            return libssh2_channel_process_startup(channel, request, (uint)request.Length, IntPtr.Zero, 0);
        }

        [DllImport(Library, CharSet = CharSet.Ansi)]
        private static extern int libssh2_session_disconnect_ex(IntPtr session, int reason, string description, string language);

        /// <summary>
        /// Sends the by-application reason code with the given description and an empty language
        /// tag.
        /// </summary>
        public static int libssh2_session_disconnect(IntPtr session, string description)
        {
            return libssh2_session_disconnect_ex(session, DisconnectByApplication, description, "");
        }

        [DllImport(Library)]
        public static extern int libssh2_session_free(IntPtr session);

        [DllImport(Library)]
        public static extern int libssh2_channel_close(IntPtr channel);

        [DllImport(Library)]
        public static extern int libssh2_channel_free(IntPtr channel);

        /// <summary>
        /// Returns 1 once the remote side has sent EOF on the channel, 0 before that.
        /// </summary>
        [DllImport(Library)]
        public static extern int libssh2_channel_eof(IntPtr channel);

        [DllImport(Library)]
        private static extern int libssh2_channel_flush_ex(IntPtr channel, int streamId);

        /// <summary>
        /// Stream id 0 targets the main data stream, the same one read and write below use.
        /// </summary>
        public static int libssh2_channel_flush(IntPtr channel)
        {
            return libssh2_channel_flush_ex(channel, 0);
        }

        [DllImport(Library)]
        private static extern IntPtr libssh2_channel_read_ex(IntPtr channel, int streamId, byte[] buffer, UIntPtr bufferLength);

        /// <summary>
        /// Reads stream 0 into the whole buffer. The native ssize_t result comes back as IntPtr and
        /// is narrowed to int: a byte count, 0, or a negative error such as EAGAIN. A count never
        /// exceeds the buffer length, so the narrowing keeps it intact.
        /// </summary>
        public static int libssh2_channel_read(IntPtr channel, byte[] buffer)
        {
            return (int)libssh2_channel_read_ex(channel, 0, buffer, new UIntPtr((uint)buffer.Length));
        }

        [DllImport(Library)]
        private static extern IntPtr libssh2_channel_write_ex(IntPtr channel, int streamId, byte[] buffer, UIntPtr bufferLength);

        /// <summary>
        /// A positive result is the number of bytes actually accepted and may be less than
        /// buffer.Length, so the rest has to go in later calls. Negative values are errors such as
        /// EAGAIN.
        /// </summary>
        public static int libssh2_channel_write(IntPtr channel, byte[] buffer)
        {
            return (int)libssh2_channel_write_ex(channel, 0, buffer, new UIntPtr((uint)buffer.Length));
        }
    }
}
