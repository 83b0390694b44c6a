using System;
using System.Collections.Generic;

namespace DorroZa.Services
{
    /// <summary>
    /// Disposing the stream closes it and releases the file.
    /// </summary>
    public interface ICsvIoStream : IDisposable
    {
        /// <summary>
        /// Outputs a single CSV line.
        /// </summary>
        void Write(IEnumerable<string> cells);

        /// <summary>
        /// Outputs a single CSV line.
        /// </summary>
        void Write(params string[] cells);

        /// <summary>
        /// Flushes the buffer, writes all data onto the output stream.
        /// </summary>
        void Flush();
        /// <summary>
        /// Flushes the buffer, writes all data onto the output stream. Closes the stream.
        /// </summary>
        void Close();
    }
}
