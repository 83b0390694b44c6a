/*
 * Runs a line-based CLI over a low-level session. Commands go out as UTF-8 text ending in a
 * newline. Incoming bytes collect in a growable buffer until complete lines can be cut off. Each
 * line is decoded, stripped of ANSI escape sequences and classified by the subclass's prompt
 * hooks, then queued for ReadLine. A prompt line carries a context path, and dequeuing it updates
 * CurrentContext. Connect must succeed before SendCommand. Disconnect drops the current context
 * and any unparsed bytes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using DorroZa.Cli.Client.LowLevel;
using DorroZa.Common;
using log4net;

namespace DorroZa.Cli.Client
{
    public abstract class SessionBase
        : ISession
    {
        /// <summary>
        /// Created once in the constructor and disposed by Dispose, so it is not null for the
        /// object's lifetime.
        /// </summary>
        private readonly LowLevel.ISession m_lowLevelSession;
        private readonly IContextFactory m_contextFactory;
        private readonly ILog m_log;
        /// <summary>
        /// Received bytes not yet turned into lines. The valid data is the DataSize bytes starting
        /// at Offset.
        /// </summary>
        private readonly Buffer m_buffer = new Buffer();
        /// <summary>
        /// Parsed lines waiting for ReadLine. Prompt entries carry ContextPath with null Text.
        /// Other entries carry Text with null ContextPath.
        /// </summary>
        private readonly Queue<CliOutputLine> m_lineBuffer = new Queue<CliOutputLine>();
        private readonly bool m_emitCliTrafficToLog;

        protected SessionBase(LowLevel.ISessionFactory sessionFactory, IContextFactory contextFactory, ILog log, bool emitCliTrafficToLog)
        {
            if (sessionFactory == null) throw new ArgumentNullException("sessionFactory");
            if (contextFactory == null) throw new ArgumentNullException("contextFactory");
            if (log == null) throw new ArgumentNullException("log");

            m_contextFactory = contextFactory;
            m_log = log;
            m_emitCliTrafficToLog = emitCliTrafficToLog;

            m_lowLevelSession = sessionFactory.Create();
        }

        public void Connect(CancellationToken cancellationToken, string hostName, string userName, string password)
        {
            if (hostName == null) throw new ArgumentNullException("hostName");
            if (userName == null) throw new ArgumentNullException("userName");
            if (password == null) throw new ArgumentNullException("password");

            // A connected session must be disconnected before it connects again.
            if (IsConnected) throw new InvalidOperationException("session is already connected.");

            m_lowLevelSession.Connect(cancellationToken, hostName, userName, password);
        }

        public void Disconnect()
        {
            // Does nothing when not connected, so calling Dispose after Disconnect does not
            // disconnect twice.
            if (m_lowLevelSession.IsConnected)
            {
                m_lowLevelSession.Disconnect();

                // Context and partial output belong to the old connection. Clearing them keeps
                // stale bytes from joining the next connection's output.
                ClearCurrentContext();
                m_buffer.Clear();
            }
        }

        public bool IsConnected
        {
            get { return m_lowLevelSession.IsConnected; }
        }

        public IPAddress HostAddress
        {
            get { return m_lowLevelSession?.HostAddress; }
        }

        public void Dispose()
        {
            Disconnect();
            m_lowLevelSession.Dispose();
        }

        public IContext CurrentContext { get; private set; }

        /// <summary>
        /// Formatting goes through string.Format, so literal braces in the command text must be
        /// doubled, for example "{{x}}".
        /// </summary>
        public void SendCommand(string commandText, params object[] args)
        {
            SendCommand(string.Format(commandText, args));
        }

        public void SendCommand(string commandText)
        {
            CheckConnection();

            WriteLineToServer(commandText);
        }

        private void WriteLineToServer(string text)
        {
            if (m_emitCliTrafficToLog)
                m_log.DebugFormat("OUT: {0}@{1}: {2}", m_lowLevelSession.Username, m_lowLevelSession.Hostname, text);

            // A newline ends each command. For example, "show" is sent as 5 bytes. The encoder
            // writes no byte order mark.
            var bytes = s_utf8Encoding.GetBytes(text + "\n");
            m_lowLevelSession.WriteStream.Write(bytes, 0, bytes.Length);
        }

        private void CheckConnection()
        {
            if (!IsConnected)
                throw new InvalidOperationException("You must connect first.");
        }

        /// <summary>
        /// Blocks until at least one line is queued, reading more bytes whenever parsing yields
        /// nothing. A null result means the stream ended.
        /// </summary>
        public CliOutputLine ReadLine(CancellationToken cancellationToken)
        {
            while (!m_lineBuffer.Any())
            {
                try
                {
                    // The buffer grows when full, so a line longer than its current capacity can
                    // still be collected.
                    if (m_buffer.RemainingCapacity == 0)
                        m_buffer.IncreaseSize();

                    // New bytes are appended right after the existing data. Waiting on Result
                    // wraps failures in AggregateException.
                    m_buffer.DataSize += m_lowLevelSession.ReadStream.ReadAsync(m_buffer.RawByteBuffer, m_buffer.Offset + m_buffer.DataSize, m_buffer.RemainingCapacity, cancellationToken).Result;
                }
                catch (AggregateException ex)
                {
                    // A single inner exception is unwrapped. End of stream maps to null, and any
                    // other exception is rethrown.
                    var e = ex.UnpackSingleAggregatedOrSelf();
                    if (e == null)
                        throw;

                    if (e is EndOfStreamException)
                        return null;

                    e.Rethrow();
                }
                catch (EndOfStreamException)
                {
                    return null;
                }

                // Parsing can yield no lines, for example when the data has no newline and is not
                // a prompt; the loop then reads again.
                ParseBuffer(m_buffer);
            }

            var line = m_lineBuffer.Dequeue();
            // The context changes when a prompt is dequeued, not when it is parsed, so
            // CurrentContext matches what the caller has read so far.
            if (line.ContextPath != null)
                SetCurrentContext(line.ContextPath);

            return line;
        }

        /// <summary>
        /// Queues every line found and then drops their bytes from the buffer. Trailing bytes that
        /// are not a prompt stay for the next read.
        /// </summary>
        private void ParseBuffer(Buffer buffer)
        {
            var lines = ParseLines(buffer).ToArray();
            if (lines.Length == 0)
                return;

            if (m_emitCliTrafficToLog)
                LogReceivedLines(lines);

            foreach (var line in lines)
            {
                var isPrompt = IsPrompt(line.Text);
                m_lineBuffer.Enqueue(new CliOutputLine {ContextPath = isPrompt ? GetPromptPath(line.Text) : null, Text = isPrompt ? null : line.Text});
            }

            var lastLine = lines[lines.Length - 1];
            // Consumes from the start of the first line to the end of the last one. For example,
            // lines at offset 0 with length 5 and at offset 5 with length 3 consume 3 + 5 - 0 = 8
            // bytes.
            buffer.Consume(lastLine.LengthInBuffer + lastLine.OffsetInBuffer - lines[0].OffsetInBuffer);
            buffer.Pack();
        }

        /// <summary>
        /// Called only for lines that IsPrompt has accepted.
        /// </summary>
        protected abstract string GetPromptPath(string line);

        protected abstract bool IsPrompt(string text);

        private void LogReceivedLines(IEnumerable<Line> lines)
        {
            foreach (var line in lines)
                m_log.DebugFormat("CLI: {0}@{1}: {2}", m_lowLevelSession.Username, m_lowLevelSession.Hostname, line.Text);
        }

        private void SetCurrentContext(string path)
        {
            CurrentContext = m_contextFactory.Create(path);
        }

        private void ClearCurrentContext()
        {
            CurrentContext = null;
        }

        private IEnumerable<int> GetNewLineOffsets(Buffer buffer)
        {
            for (var i = 0; i < buffer.DataSize; i++)
            {
                // Only LF bytes split lines. A preceding CR is removed later by GetLineText.
                if (buffer.RawByteBuffer[i] == NewLineAsciiCode)
                    yield return i + buffer.Offset;
            }
        }

        private IEnumerable<Line> ParseLines(Buffer buffer)
        {
            var newLineOffsets = GetNewLineOffsets(buffer).ToArray();
            if (newLineOffsets.Length == 0)
            {
                // A prompt usually arrives without a trailing newline, so newline-free data counts
                // as a line only when it looks like a prompt. Otherwise the loop waits for more
                // bytes.
                if (IsPrompt(buffer))
                    return new[] {new Line(GetLineText(buffer.RawByteBuffer, buffer.Offset, buffer.DataSize), buffer.Offset, buffer.DataSize)}; // we don't care about new lines anymore

                return new Line[0];
            }

            return GetLines(buffer, newLineOffsets);
        }

        private string GetLineText(byte[] bytes, int offset, int size)
        {
            // Decodes the bytes, trims trailing CR and LF, then removes ANSI control sequences:
            // ESC[ or 0x9B, then non-letters, then one letter, as in "\x1B[0m".
            return s_ansiEscapeCodesRegex.Replace(s_utf8Encoding.GetString(bytes, offset, size).TrimEnd('\r', '\n'), "");
        }

        private IEnumerable<Line> GetLines(Buffer buffer, IEnumerable<int> newLineOffsets)
        {
            // Each line's length includes its own newline byte. For example, "ab\r\ncd\n" at
            // offset 0 yields "ab" at (0, 4) and "cd" at (4, 3).
            var lineStartOffset = buffer.Offset;
            var lastOffsetInBuffer = buffer.Offset + buffer.DataSize - 1;

            foreach (var newLinePosition in newLineOffsets)
            {
                yield return new Line(GetLineText(buffer.RawByteBuffer, lineStartOffset, newLinePosition + 1 - lineStartOffset), lineStartOffset, newLinePosition + 1 - lineStartOffset);
                lineStartOffset = newLinePosition + 1;
            }

            // Text after the last newline is emitted only if it is a prompt. Otherwise it stays in
            // the buffer until its newline arrives.
            if (lineStartOffset < lastOffsetInBuffer)
            {
                var text = GetLineText(buffer.RawByteBuffer, lineStartOffset, buffer.DataSize - lineStartOffset);
                if (IsPrompt(text))
                    yield return new Line(text, lineStartOffset, buffer.DataSize - lineStartOffset);
            }
        }

        private bool IsPrompt(Buffer buffer)
        {
            return IsPrompt(GetLineText(buffer.RawByteBuffer, buffer.Offset, buffer.DataSize));
        }

        /// <summary>
        /// Pairs decoded text with its byte position so that ParseBuffer can work out how many
        /// bytes to consume.
        /// </summary>
        private class Line
        {
            public Line(string text, int offsetInBuffer, int lengthInBuffer)
            {
                Text = text;
                OffsetInBuffer = offsetInBuffer;
                LengthInBuffer = lengthInBuffer;
            }

            public string Text { get; }
            public int OffsetInBuffer { get; }
            public int LengthInBuffer { get; }
        }

        private const byte NewLineAsciiCode = 10;
        private static readonly Regex s_ansiEscapeCodesRegex = new Regex(@"(\x1B\[|\x9b)[^a-zA-Z]*[a-zA-Z]", RegexOptions.Compiled);
        /// <summary>
        /// Writes no byte order mark, and invalid bytes are replaced during decoding rather than
        /// throwing.
        /// </summary>
        private static readonly Encoding s_utf8Encoding = new UTF8Encoding(false, false);
    }
}
