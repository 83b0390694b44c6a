/*
 * Opens a SharpCompress IReader over a stream; the reader options may be left out.
 */
using System.IO;
using SharpCompress.Common;
using SharpCompress.Readers;

namespace DorroZa.Common
{
	public interface ISharpCompressReaderFactory
	{
		IReader Open(Stream stream, ReaderOptions options = null);
	}
}
