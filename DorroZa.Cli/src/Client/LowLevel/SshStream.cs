/*
 * Adapts an open libssh2 channel to a Stream over a non-blocking session. Reads and writes retry
 * while libssh2 reports EAGAIN and wait through ChannelUtils between attempts; any other negative
 * code becomes an SshException. The stream keeps the socket, session and channel it was given but
 * never frees them, since Session.Disconnect does. It supports neither seeking nor length.
 */
using System;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using DorroZa.Common;

namespace DorroZa.Cli.Client.LowLevel
{
    public class SshStream : System.IO.Stream
    {
        private readonly Socket m_socket;
        private readonly IntPtr m_session;
        private readonly IntPtr m_channel;

        public SshStream(Socket socket, IntPtr session, IntPtr channel)
        {
            m_socket = socket;
            m_session = session;
            m_channel = channel;
        }

        public override void Flush()
        {
            SshException.ThrowOnError(m_session, LibSsh2.libssh2_channel_flush(m_channel));
        }

        public override long Seek(long offset, System.IO.SeekOrigin origin)
        {
            throw new NotSupportedException();
        }

        public override void SetLength(long value)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Runs synchronously and always returns a task that has already completed. Data lands in a
        /// temporary array of count bytes and is then copied to buffer at offset; with count 1024
        /// and 200 bytes available, buffer[offset] through buffer[offset+199] are filled and the
        /// result is 200. A failed wait gives a canceled task, a negative code gives a faulted one,
        /// and 0 at channel EOF gives an EndOfStreamException.
        /// </summary>
        public override Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
        {
            using (var evt = new AutoResetEvent(false))
            {
                var buffer2 = new byte[count];
                int rc;
                while ((rc = LibSsh2.libssh2_channel_read(m_channel, buffer2)) == (int)LibSsh2.ErrorCodes.EAGAIN)
                {
                    if (!ChannelUtils.WaitNoThrow(m_socket, m_session, evt, cancellationToken))
                        return Task.FromCanceled<int>(cancellationToken);
                }

                if (rc < 0)
                    return Task.FromException<int>(SshException.Create(m_session, rc));

                if ((rc == 0) && (LibSsh2.libssh2_channel_eof(m_channel) != 0))
                    return Task.FromException<int>(new System.IO.EndOfStreamException());

                if (rc > 0)
                    Array.Copy(buffer2, 0, buffer, offset, rc);
                return Task.FromResult<int>(rc);
            }
        }
        public override int Read(byte[] buffer, int offset, int count)
        {
            try
            {
                // The task from ReadAsync is already complete, so Result does not block. Its
                // faults arrive wrapped in an AggregateException, and the catch rethrows the inner
                // exception.
                return ReadAsync(buffer, offset, count, CancellationToken.None).Result;
            }
            catch (AggregateException aex)
            {
                aex.UnpackSingleAggregatedOrSelf().Rethrow();
                return 0;
            }
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            int written = 0;
            using (var evt = new AutoResetEvent(false))
            {
                while (written < count)
                {
                    // Each pass copies only the bytes still unwritten, so a partial write moves
                    // forward: with count 100 and 60 bytes accepted, the next pass sends the
                    // remaining 40 starting at offset+60.
                    var buffer2 = new byte[count - written];
                    Array.Copy(buffer, offset + written, buffer2, 0, count - written);
                    var rc = LibSsh2.libssh2_channel_write(m_channel, buffer2);
                    if (rc == (int)LibSsh2.ErrorCodes.EAGAIN)
                    {
                        ChannelUtils.WaitNoThrow(m_socket, m_session, evt, CancellationToken.None);
                        continue;
                    }
                    SshException.ThrowOnError(m_session, rc);
                    written += rc;
                }
            }
        }

        public override bool CanRead { get { return true; } }

        public override bool CanSeek { get { return false; } }

        public override bool CanWrite { get { return true; } }

        public override long Length { get { throw new NotSupportedException(); } }

        public override long Position
        {
            get
            {
                throw new NotSupportedException();
            }
            set
            {
                throw new NotSupportedException();
            }
        }
    }
}
