/*
 * Keeps a growable byte array whose live data is the window that starts at Offset and runs for
 * DataSize bytes. AppendByte writes just past the window, Consume drops bytes from its front, Pack
 * slides the window back to index zero, and ToString decodes the window as UTF-8.
 */
using System;
using System.Text;

namespace DorroZa.Cli.Client
{
    public class Buffer
    {
        public Buffer()
        {
            Clear();
        }

        public byte[] RawByteBuffer
        {
            get { return m_buffer; }
        }

        public int Offset { get; private set; }
        
        public int DataSize { get; set; }

        public bool IsEmpty
        {
            get
            {
                return DataSize == 0;
            }
        }

        public int RemainingCapacity
        {
            get
            {
                // Counts only the free space after the window, so bytes freed by Consume stay
                // unusable until Pack resets Offset; with length 256, Offset 10 and DataSize 200
                // the result is 46.
                return m_buffer.Length - DataSize - Offset;
            }
        }

        /// <summary>
        /// Double the size of the buffer
        /// </summary>
        public void IncreaseSize()
        {
            Array.Resize(ref m_buffer, m_buffer.Length * 2);
        }

        public void Consume(int length)
        {
            // Moving the start and shrinking the size by the same count keeps Offset + DataSize
            // unchanged.
            Offset += length;
            DataSize -= length;
        }

        public void AppendByte(byte b)
        {
            // The array grows only when the tail is full, even when Pack could free space at the
            // front; one doubling takes 256 to 512.
            if (RemainingCapacity == 0)
            {
                IncreaseSize();
            }

            m_buffer[Offset + DataSize] = b;
            DataSize++;
        }

        /// <summary>
        /// Move the buffer contents to the front to clear out
        /// space.
        /// </summary>
        public void Pack()
        {
            if (Offset > 0 && DataSize > 0)
            {
                // Array.Copy handles an overlapping source and destination within the same array.
                // The copy is skipped when there is nothing to move, but Offset is reset either
                // way.
                Array.Copy(m_buffer, Offset, m_buffer, 0, DataSize);
            }

            Offset = 0;
        }

        public override string ToString()
        {
            return Encoding.UTF8.GetString(m_buffer, Offset, DataSize);
        }

        public void Clear()
        {
            // A new array replaces the old one, so capacity goes back to 256 after any growth.
            m_buffer = new byte[DefaultInitialBufferSize];
            Offset = 0;
            DataSize = 0;
        }

        private byte[] m_buffer;
        private const int DefaultInitialBufferSize = 256;
    }
}
