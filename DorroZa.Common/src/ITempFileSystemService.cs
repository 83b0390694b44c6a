/*
 * Hands out temporary directories and files, each released by its matching Free call. The service
 * itself is disposable.
 */
using System;

namespace DorroZa.Common
{
	public interface ITempFileSystemService : IDisposable
	{
		string AllocateTempDirectory();
		void FreeTempDirectory(string directory);

		string AllocateTempFile();
		string AllocateTempFile(string fileName);
		void FreeTempFile(string file);
	}
}
