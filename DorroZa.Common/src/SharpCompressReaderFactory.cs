/*
 * Opens a SharpCompress reader over a stream. When no options are given it sets LeaveStreamOpen,
 * so disposing the reader does not close the caller's stream.
 */
using System.IO;
using SharpCompress.Common;
using SharpCompress.Readers;

namespace DorroZa.Common
{
    public class SharpCompressReaderFactory : ISharpCompressReaderFactory
    {
        public IReader Open(Stream stream, ReaderOptions options = null)
        {
            return ReaderFactory.Open(stream, options ?? new ReaderOptions { LeaveStreamOpen = true });
        }
    }
}
