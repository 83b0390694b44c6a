/*
 * Wraps file and directory operations: enumerating, reading, writing, copying, moving and
 * deleting. It offers whole-file reads and writes, text readers and writers, raw streams and
 * temporary names. Overloads add search patterns, append flags, overwrite flags and encodings.
 * Directory helpers work on whole trees, such as cleaning a directory, copying one, moving one or
 * deleting one recursively.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace DorroZa.Common
{
	public interface IFileSystemService
	{
		IEnumerable<string> EnumerateFiles(string path);
		IEnumerable<string> EnumerateFiles(string path, string searchPattern);
		void WriteAllText(string path, string contents);
		void WriteAllBytes(string path, byte[] contents);
		void WriteAllLines(string path, string[] lines, Encoding encoding);

		void CreateDirectory(string path);

		byte[] ReadAllBytes(string path);
		string ReadAllText(string path);
		string[] ReadAllLines(string path);

		void DeleteFile(string fileName);
		bool DirectoryExists(string path);
		string[] GetFiles(string directoryPath);
		string[] GetFiles(string directoryPath, string searchPattern);
		/// <summary>
		/// SearchOption from System.IO picks between the top directory only and all subdirectories.
		/// </summary>
		string[] GetFiles(string directoryPath, string searchPattern, SearchOption searchOptions);
		bool FileExists(string path);

		Stream OpenFileStream(string path, FileMode mode, FileAccess access, FileShare share);
		TextReader NewStreamReader(string path);
		TextReader NewStreamReader(string path, Encoding encoding);
		TextWriter NewStreamWriter(string path);
		TextWriter NewStreamWriter(string path, bool append);
		TextWriter NewStreamWriter(string path, bool append, Encoding encoding);
		void Copy(string source, string target);
		void Copy(string source, string target, bool overwrite);
		void DeleteDirectory(string path, bool recursive);

		void CopyFiles(string sourceFolder, string targetFolder, string pattern);

		void MoveFile(string sourceFileName, string destinationFileName);
		IEnumerable<string> EnumerateDirectories(string path);
		string GetRandomFileName();
		void CleanDirectory(string path);
		void CopyDirectory(string source, string target);

		void MoveDirectory(string source, string target);

		/// <summary>
		/// Unlike the path-based Copy overloads, this one copies data between two streams that are
		/// already open.
		/// </summary>
		void Copy(Stream sourceStream, Stream destinationStream);
		string GetTempFileName();
		bool IsFileInUse(string filePath);
		/// <summary>
		/// Exposes the temporary-files location as a property, beside the temp file name methods.
		/// </summary>
		string TempPath { get; }
	}
}
