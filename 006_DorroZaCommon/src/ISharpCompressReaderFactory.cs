using System.IO;
using SharpCompress.Common;
using SharpCompress.Reader;

namespace DorroZa.Common
{
	/// <summary>
	/// Opens an archive reader; by default the reader leaves the given stream open, so the caller
	/// still owns it.
	/// </summary>
	public interface ISharpCompressReaderFactory
	{
		IReader Open(Stream stream, Options options = Options.KeepStreamsOpen);
	}
}
