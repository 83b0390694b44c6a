using System;
using System.Collections.Generic;

namespace DorroZa.Services
{
    /// <summary>
    /// Writes CSV rows to an open file; dispose it to release the file.
    /// </summary>
    public interface ICsvIoStream : IDisposable
    {
        void Write(IEnumerable<string> cells);
        void Write(params string[] cells);
        void Flush();
        void Close();
    }
}
