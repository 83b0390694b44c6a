/*
 * Feeds the TaldeVik session a byte stream split into chunks to check how it rebuilds output
 * lines. ChunkStream hands out one chunk per read and then throws EndOfStreamException.
 * StreamSession wraps that stream as the low-level session and acts as its own factory, and
 * SessionFactory builds the session under test on top of it. The tests check that lines and
 * prompts split across reads are joined and that escape sequences are stripped. They also check
 * that a prompt appears as a line with null text carrying the context path, and that commands are
 * written with a trailing newline.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using DorroZa.Cli.Client;
using log4net;
using Xunit;
using LowLevel = DorroZa.Cli.Client.LowLevel;

namespace DorroZa.Tests.Cli
{
    /// <summary>
    /// The TaldeVik session turns the SSH byte stream into output lines and prompts.
    /// </summary>
    public class SessionTests
    {
        /// <summary>Hands out the given chunks one read at a time, then ends like the SSH stream.</summary>
        private class ChunkStream : Stream
        {
            /// <summary>
            /// Chunks are encoded once in the constructor and consumed in order, one per read.
            /// </summary>
            private readonly Queue<byte[]> m_chunks;

            public ChunkStream(IEnumerable<string> chunks)
            {
                m_chunks = new Queue<byte[]>();
                foreach (var chunk in chunks)
                    m_chunks.Enqueue(Encoding.UTF8.GetBytes(chunk));
            }

            public MemoryStream Written { get; } = new MemoryStream();

            /// <summary>
            /// A whole chunk is copied on each read without looking at count, so every chunk must
            /// fit in the space the caller offers.
            /// </summary>
            public override Task<int> ReadAsync(byte[] buffer, int offset, int count, CancellationToken cancellationToken)
            {
                // Running out of chunks ends the stream, after which ReadLine returns null, as the
                // first test checks.
                if (m_chunks.Count == 0)
                    return Task.FromException<int>(new EndOfStreamException());
                var chunk = m_chunks.Dequeue();
                chunk.CopyTo(buffer, offset);
                return Task.FromResult(chunk.Length);
            }

            /// <summary>
            /// The synchronous read blocks on the async one, so both paths consume the same queue.
            /// </summary>
            public override int Read(byte[] buffer, int offset, int count) => ReadAsync(buffer, offset, count, CancellationToken.None).Result;
            /// <summary>
            /// Everything the session writes is kept, so the exact bytes of a sent command can be
            /// checked.
            /// </summary>
            public override void Write(byte[] buffer, int offset, int count) => Written.Write(buffer, offset, count);
            public override void Flush() { }
            public override long Seek(long offset, SeekOrigin origin) => throw new System.NotSupportedException();
            public override void SetLength(long value) => throw new System.NotSupportedException();
            public override bool CanRead => true;
            public override bool CanSeek => false;
            public override bool CanWrite => true;
            public override long Length => throw new System.NotSupportedException();
            public override long Position { get => throw new System.NotSupportedException(); set => throw new System.NotSupportedException(); }
        }

        /// <summary>
        /// One object serves as both session and factory; Create returns itself, so the test keeps
        /// a handle on the stream.
        /// </summary>
        private class StreamSession : LowLevel.ISession, LowLevel.ISessionFactory
        {
            public StreamSession(ChunkStream stream) { Stream = stream; }
            public ChunkStream Stream { get; }
            /// <summary>
            /// Connect only sets the flag; no network is involved.
            /// </summary>
            public void Connect(CancellationToken cancellationToken, string hostName, string userName, string password) { IsConnected = true; }
            public void Disconnect() { IsConnected = false; }
            public bool IsConnected { get; private set; }
            /// <summary>
            /// Reads and writes share the one ChunkStream.
            /// </summary>
            public Stream ReadStream => Stream;
            public Stream WriteStream => Stream;
            public IPAddress HostAddress => IPAddress.Loopback;
            public string Hostname => "127.0.0.1";
            public string Username => "admin";
            public void Dispose() { }
            public LowLevel.ISession Create() => this;
        }

        [Fact]
        public void ReadLine_SplitsLinesStripsEscapesAndTracksPromptContext()
        {
            var stream = new ChunkStream(new[]
            {
                "show vlans\r\nVID  Name\r\n\x1b[1mvlan1\x1b[0m  de",
                "fault\r\nsw:/config/vl",
                "an-1/#> "
            });
            var lowLevel = new StreamSession(stream);
            var session = new DorroZa.Cli.TaldeVik.Client.SessionFactory(lowLevel, new ContextFactory(), LogManager.GetLogger(typeof(SessionTests))).Create(false);
            session.Connect(CancellationToken.None, "127.0.0.1", "admin", "admin");

            session.SendCommand("show vlans");
            var texts = new List<string>();
            CliOutputLine line;
            // A prompt comes back as a line whose Text is null, which ends the loop.
            while ((line = session.ReadLine(CancellationToken.None)).Text != null)
                texts.Add(line.Text);

            Assert.Equal(new[] { "show vlans", "VID  Name", "vlan1  default" }, texts);
            // From "sw:/config/vlan-1/#> " the host and colon are dropped, along with the trailing
            // slash and "#> ", leaving /config/vlan-1.
            Assert.Equal("/config/vlan-1", line.ContextPath);
            Assert.Equal("/config/vlan-1", session.CurrentContext.Path);
            // The command goes out with a single line feed and no carriage return.
            Assert.Equal("show vlans\n", Encoding.UTF8.GetString(stream.Written.ToArray()));
            // Once the stream has ended, ReadLine returns null instead of a line.
            Assert.Null(session.ReadLine(CancellationToken.None));
        }

        [Fact]
        public void ReadLine_ColouredPromptWithoutNewLine_IsAPrompt()
        {
            // The escape codes sit inside the prompt itself, and the prompt has no line break
            // after it.
            var stream = new ChunkStream(new[] { "\x1b[1msw:/config/\x1b[0m#> " });
            var lowLevel = new StreamSession(stream);
            var session = new DorroZa.Cli.TaldeVik.Client.SessionFactory(lowLevel, new ContextFactory(), LogManager.GetLogger(typeof(SessionTests))).Create(false);
            session.Connect(CancellationToken.None, "127.0.0.1", "admin", "admin");

            session.SendCommand("config");
            var line = session.ReadLine(CancellationToken.None);

            Assert.NotNull(line);
            Assert.Null(line.Text);
            // After the escapes are removed, "/config/" loses its trailing slash and gives
            // /config.
            Assert.Equal("/config", line.ContextPath);
        }
    }
}
