/*
 * Hands out temporary directories and file paths under the file system service's temp path and
 * tracks each one, deleting them on request or all together in Dispose. Directories are created at
 * once. The named-file overload only builds a path and creates nothing itself. Directories and
 * files each have their own set and lock, so operations on one kind do not block the other. Any
 * deletion failure is logged instead of thrown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using DorroZa.Common;

namespace DorroZa.Common
{
	public class TempFileSystemService : ITempFileSystemService, IDisposable
	{
		/// <summary>
		/// Paths are compared case-insensitively, so a free call matches regardless of letter case.
		/// </summary>
		readonly ISet<string> m_allocatedTempDirectories = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
		readonly ISet<string> m_allocatedTempFiles = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

		readonly IGuidProvider m_guidProvider;
		readonly IFileSystemService m_fileSystemService;
		readonly log4net.ILog m_log;

		public TempFileSystemService(IGuidProvider guidProvider, IFileSystemService fileSystemService, log4net.ILog log)
		{
			if (guidProvider == null)
				throw new ArgumentNullException("guidProvider");
			if (fileSystemService == null)
				throw new ArgumentNullException("fileSystemService");
			if (log == null)
				throw new ArgumentNullException("log");

			m_guidProvider = guidProvider;
			m_fileSystemService = fileSystemService;
			m_log = log;
		}

		#region ITempFileSystemService Members

		public string AllocateTempDirectory()
		{
			lock (m_allocatedTempDirectories)
			{
				// The "N" format writes the GUID as 32 hex digits without hyphens, giving a unique
				// folder name.
				var directoryName = m_guidProvider.NewGuid().ToString("N");
				var tempDirectory = Path.Combine(m_fileSystemService.TempPath, directoryName);

				// The directory is created before it is tracked, so if creation throws nothing is
				// recorded.
				m_fileSystemService.CreateDirectory(tempDirectory);
				m_allocatedTempDirectories.Add(tempDirectory);
				return tempDirectory;
			}
		}

		public void FreeTempDirectory(string directory)
		{
			lock (m_allocatedTempDirectories)
				if (m_allocatedTempDirectories.Contains(directory))
					try
					{
						m_fileSystemService.DeleteDirectory(directory, true);
						// The path is removed only after the delete succeeds, so a failed delete
						// stays tracked and Dispose tries it again.
						m_allocatedTempDirectories.Remove(directory);
					}
					catch (Exception e)
					{
						m_log.Error(string.Format("Failed to delete directory '{0}'", directory), e);
					}
		}

		public string AllocateTempFile()
		{
			lock (m_allocatedTempFiles)
			{
				var tempFile = m_fileSystemService.GetTempFileName();
				m_allocatedTempFiles.Add(tempFile);
				return tempFile;
			}
		}

		public string AllocateTempFile(string fileName)
		{
			lock (m_allocatedTempFiles)
			{
				// Example: fileName "report.xml" gives "<TempPath>\<32 hex digits>_report.xml".
				// The GUID part keeps repeated names from colliding. No file is created, only
				// tracked.
				var tempDirectory = Path.Combine(m_fileSystemService.TempPath, string.Format("{0}_{1}", m_guidProvider.NewGuid().ToString("N"), fileName));
				m_allocatedTempFiles.Add(tempDirectory);
				return tempDirectory;
			}
		}

		public void FreeTempFile(string file)
		{
			lock (m_allocatedTempFiles)
				if (m_allocatedTempFiles.Contains(file))
					try
					{
						m_fileSystemService.DeleteFile(file);
						m_allocatedTempFiles.Remove(file);
					}
					catch (Exception e)
					{
						m_log.Error(string.Format("Failed to delete file '{0}'", file), e);
					}
		}

		#endregion

		public void Dispose()
		{
			lock (m_allocatedTempDirectories)
			{
				// A failure on one entry is logged and the loop moves on. The set is then cleared,
				// so failed paths are not retried.
				foreach (var tempDir in m_allocatedTempDirectories)
					try
					{
						m_fileSystemService.DeleteDirectory(tempDir, true);
					}
					catch (Exception e)
					{
						m_log.Error(string.Format("Failed to delete directory '{0}'", tempDir), e);
					}

				m_allocatedTempDirectories.Clear();
			}

			lock (m_allocatedTempFiles)
			{
				foreach (var s in m_allocatedTempFiles)
					try
					{
						m_fileSystemService.DeleteFile(s);
					}
					catch (Exception e)
					{
						m_log.Error(string.Format("Failed to delete file '{0}'", s), e);
					}
				m_allocatedTempFiles.Clear();
			}
		}
	}
}
