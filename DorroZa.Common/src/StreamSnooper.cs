/*
 * Stream decorator that passes every call to an inner stream. After the inner call succeeds, it
 * raises an event describing the operation, so observers can watch reads, writes, seeks, flushes,
 * length changes and position sets. If the inner call throws, no event is raised. Exceptions
 * thrown by handlers are swallowed, so the stream's caller never sees them. The snooper owns the
 * inner stream and disposes it.
 */
using System;
using System.IO;

namespace DorroZa.Common
{
    public class StreamSnooper : Stream
    {
        private readonly Stream m_innerStream;
        public event Action FlushPerformed;
        public event Action<long, SeekOrigin, long> SeekPerformed;
        public event Action<long> SetLengthPerformed;
        public event Action<byte[], int, int, int> ReadPerformed;
        public event Action<byte[], int, int> WritePerformed;
        public event Action<long> PositionSetPerformed;

        public StreamSnooper(Stream innerStream)
        {
            if (innerStream == null)
            {
                throw new ArgumentNullException(nameof(innerStream));
            }
            m_innerStream = innerStream;
        }

        private void SafeInvoke(Action action)
        {
            try
            {
                action();
            }
            catch (Exception)
            {
            }
        }

        public override void Flush()
        {
            m_innerStream.Flush();
            // Copying the delegate to a local means that a handler unsubscribing on another thread
            // between the null check and the call cannot cause a null reference.
            var ev = FlushPerformed;
            if (ev != null)
            {
                SafeInvoke(ev);
            }
        }

        public override long Seek(long offset, SeekOrigin origin)
        {
            var result = m_innerStream.Seek(offset, origin);
            var ev = SeekPerformed;
            if (ev != null)
            {
                // Handlers receive the requested offset and origin plus the resulting absolute
                // position. For example, Seek(-10, End) on a 100-byte stream reports (-10, End,
                // 90).
                SafeInvoke(() => ev(offset, origin, result));
            }

            return result;
        }

        public override void SetLength(long value)
        {
            m_innerStream.SetLength(value);
            var ev = SetLengthPerformed;
            if (ev != null)
            {
                SafeInvoke(() => ev(value));
            }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            var result = m_innerStream.Read(buffer, offset, count);
            var ev = ReadPerformed;
            if (ev != null)
            {
                // Both the requested count and the bytes actually read are passed on. For example,
                // Read(buf, 0, 100) returning 40 reports (buf, 0, 100, 40), and a result of 0
                // marks the end of the stream.
                SafeInvoke(() => ev(buffer, offset, count, result));
            }

            return result;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            m_innerStream.Write(buffer, offset, count);
            var ev = WritePerformed;
            if (ev != null)
            {
                SafeInvoke(() => ev(buffer, offset, count));
            }
        }

        public override bool CanRead => m_innerStream.CanRead;

        public override bool CanSeek => m_innerStream.CanSeek;

        public override bool CanWrite => m_innerStream.CanWrite;

        public override long Length => m_innerStream.Length;

        public override long Position
        {
            get => m_innerStream.Position;
            set
            {
                // Only setting Position raises an event; reading it does not.
                m_innerStream.Position = value;
                var ev = PositionSetPerformed;
                if (ev != null)
                {
                    SafeInvoke(() => ev(value));
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                m_innerStream.Dispose();
            }
        }
    }
}
