/*
 * Wraps System.IO file, directory, path and stream calls behind IFileSystemService so callers can
 * swap in another implementation. Most methods pass their arguments straight to System.IO, and any
 * exception it throws reaches the caller unchanged. A few add their own logic: the Enumerate
 * methods return nothing for a missing directory, CleanDirectory empties a directory but keeps it,
 * CopyDirectory copies a whole tree recursively, Copy(Stream, Stream) pumps bytes in chunks, and
 * IsFileInUse turns an exclusive-open attempt into a yes or no answer. The class holds no state,
 * so its methods can be called in any order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace DorroZa.Common
{

    /// <summary>
    /// Provides an abstraction level above System.IO.File and System.IO.Directory for better
    /// unit testing and code decoupling.
    /// </summary>
    public class FileSystemService : IFileSystemService
    {
        /// <summary>
        /// Returns an empty sequence instead of throwing when the directory is missing.
        /// Directory.EnumerateFiles is lazy, so names are produced while the caller iterates, and
        /// only files directly inside path are listed.
        /// </summary>
        public IEnumerable<string> EnumerateFiles(string path)
        {
            if (Directory.Exists(path))
            {
                return Directory.EnumerateFiles(path);
            }
            return Enumerable.Empty<string>();
        }

        /// <summary>
        /// The searchPattern is matched by Directory.EnumerateFiles against the top level only. A
        /// missing directory gives an empty sequence, the same as the overload without a pattern.
        /// </summary>
        public IEnumerable<string> EnumerateFiles(string path, string searchPattern)
        {
            if (Directory.Exists(path))
            {
                return Directory.EnumerateFiles(path, searchPattern);
            }
            return Enumerable.Empty<string>();
        }

        /// <summary>
        /// Lists only the immediate subdirectories, lazily, and returns an empty sequence for a
        /// missing path.
        /// </summary>
        public IEnumerable<string> EnumerateDirectories(string path)
        {
            if (Directory.Exists(path))
            {
                return Directory.EnumerateDirectories(path);
            }
            return Enumerable.Empty<string>();
        }

        /// <summary>
        /// Produces a random name only; no file is created on disk.
        /// </summary>
        public string GetRandomFileName()
        {
            return Path.GetRandomFileName();
        }

        /// <summary>
        /// Removes everything inside path but leaves path itself in place. Files at the top level
        /// are deleted first, then each subdirectory is removed together with all its contents. A
        /// missing path makes GetFiles throw DirectoryNotFoundException before anything is deleted.
        /// </summary>
        public void CleanDirectory(string path)
        {
            DirectoryInfo baseDir = new DirectoryInfo(path);
            
            foreach(FileInfo file in baseDir.GetFiles())
            {
                file.Delete();
            }
            foreach (DirectoryInfo dir in baseDir.GetDirectories())
            {
                // Exists is checked again just before the delete, and the recursive flag lets a
                // non-empty subdirectory be removed in one call.
                if (dir.Exists)
			        dir.Delete(true);
            }
        }

        /// <summary>
        /// Copies a tree depth-first. It creates target if needed, copies the top-level files into
        /// it, then calls itself for each subdirectory with a matching target path. For example,
        /// source A holding file x and folder B yields target\x, then CopyDirectory(A\B, target\B).
        /// </summary>
        public void CopyDirectory(string source, string target)
        {
            var sourceDir = new DirectoryInfo(source);
            var subdirs = sourceDir.GetDirectories();

            
            // Check if the source directory exists
            if (!sourceDir.Exists)
            {
                throw new DirectoryNotFoundException("Source directory does not exist or could not be found: "
                    + source);
            }               

            // If the destination directory doesn't exist, create it.
            if (!Directory.Exists(target))
            {
                // CreateDirectory also creates any missing parent folders of target.
                Directory.CreateDirectory(target);
            }

            // Get the files in the directory and copy them to the new location.
            var files = sourceDir.GetFiles();
            foreach (var file in files)
            {
                var temppath = Path.Combine(target, file.Name);
                // Overwrite is false, so a file that already exists at the target makes CopyTo
                // throw and stops the copy part-way.
                file.CopyTo(temppath, false);
            }

            // Copy each subdirectory using recursion.
            foreach (var subdir in subdirs)
            {
                var temppath = Path.Combine(target, subdir.Name);
                // Recursion depth equals the depth of the source tree.
                CopyDirectory(subdir.FullName, temppath);
            }

        }

        public void MoveDirectory(string source, string target)
        {
            Directory.Move(source, target);
        }

        /// <summary>
        /// Represents <see cref="IFileSystemService.WriteAllText(string,string)"/>
        /// </summary>
        public void WriteAllText(string path, string contents)
        {
            // Creates the file, or replaces its whole contents if it already exists.
            System.IO.File.WriteAllText(path, contents);
        }


        /// <summary>
        /// Represents <see cref="IFileSystemService.WriteAllBytes"/>
        /// </summary>
        public void WriteAllBytes(string path, byte[] contents)
        {
            System.IO.File.WriteAllBytes(path, contents);
        }

        /// <summary>
        /// Represents <see cref="IFileSystemService.WriteAllLines(string,string[],Encoding)"/>
        /// </summary>
        public void WriteAllLines(string path, string[] lines, Encoding encoding)
        {
            System.IO.File.WriteAllLines(path, lines, encoding);
        }

        /// <summary>
        /// Represents <see cref="IFileSystemService.CreateDirectory(string)"/>
        /// </summary>
        public void CreateDirectory(string path)
        {
            System.IO.Directory.CreateDirectory(path);
        }

       /// <summary>
        /// Represents <see cref="IFileSystemService.ReadAllBytes(string)"/>
       /// </summary>
       public byte[] ReadAllBytes(string path)
       {
           return System.IO.File.ReadAllBytes(path);
       }

        /// <summary>
        /// Represents <see cref="IFileSystemService.ReadAllText(string)"/>
        /// </summary>
        public string ReadAllText(string path)
        {
            return System.IO.File.ReadAllText(path);
        }

        /// <summary>
        /// Represents <see cref="IFileSystemService.ReadAllLines(string)"/>
        /// </summary>
        public string[] ReadAllLines(string path)
        {
            return System.IO.File.ReadAllLines(path);
        }

        /// <summary>
        /// Represents <see cref="IFileSystemService.OpenFileStream(string ,FileMode ,FileAccess ,FileShare)"/>
        /// </summary>
        public Stream OpenFileStream(string path, FileMode mode, FileAccess access, FileShare share)
        {
            // The caller owns the returned stream and must dispose it to release the file handle.
            return new FileStream(path, mode, access, share);
        }

        /// <summary>
        /// Represents <see cref="IFileSystemService.DeleteFile(string)"/>
        /// </summary>
        public void DeleteFile(string fileName)
        {
            System.IO.File.Delete(fileName);
        }

        /// <summary>
        /// Represents <see cref="IFileSystemService.DirectoryExists(string)"/>
        /// </summary>
        public bool DirectoryExists(string path)
        {
            return System.IO.Directory.Exists(path);
        }

        /// <summary>
        /// Represents <see cref="IFileSystemService.GetFiles(string)"/>
        /// </summary>
        public string[] GetFiles(string directoryPath)
        {
            return System.IO.Directory.GetFiles(directoryPath);
        }

        /// <summary>
        /// Represents <see cref="IFileSystemService.GetFiles(string,string)"/>
        /// </summary>
        public string[] GetFiles(string directoryPath, string searchPattern)
        {
            return System.IO.Directory.GetFiles(directoryPath, searchPattern);
        }

        /// <summary>
        /// Represents <see cref="IFileSystemService.GetFiles(string,string,SearchOption)"/>
        /// </summary>
        public string[] GetFiles(string directoryPath, string searchPattern, SearchOption searchOptions)
        {
            return System.IO.Directory.GetFiles(directoryPath, searchPattern, searchOptions);
        }

        /// <summary>
        /// Represents <see cref="IFileSystemService.NewStreamReader(string)"/>
        /// </summary>
        public TextReader NewStreamReader(string path)
        {
            // This StreamReader constructor detects the encoding from a byte order mark when one
            // is present.
            return new StreamReader(path);
        }

        /// <summary>
        /// Represents <see cref="IFileSystemService.NewStreamReader(string,Encoding)"/>
        /// </summary>
        public TextReader NewStreamReader(string path, Encoding encoding)
        {
            // Passing false turns off byte-order-mark detection, so the given encoding is always
            // used.
            return new StreamReader(path, encoding, false);
        }

        /// <summary>
        /// Represents <see cref="IFileSystemService.FileExists(string)"/>
        /// </summary>
        public bool FileExists(string path)
        {
            return System.IO.File.Exists(path);
        }

        /// <summary>
        /// Represents <see cref="IFileSystemService.NewStreamWriter(string)"/>
        /// </summary>
        public TextWriter NewStreamWriter(string path)
        {
            // An existing file is truncated; use the append overload to keep its contents.
            return new StreamWriter(path);
        }

        /// <summary>
        /// Represents <see cref="IFileSystemService.NewStreamWriter(string,bool)"/>
        /// </summary>
        public TextWriter NewStreamWriter(string path, bool append)
        {
            // With append true, text is added at the end of the file, and the file is created if
            // it is missing.
            return new StreamWriter(path, append);
        }

        /// <summary>
        /// Represents <see cref="IFileSystemService.NewStreamWriter(string,bool,Encoding)"/>
        /// </summary>
        public TextWriter NewStreamWriter(string path, bool append, Encoding encoding)
        {
            return new StreamWriter(path, append, encoding);
        }

        /// <summary>
        /// Represents <see cref="IFileSystemService.Copy(string,string)"/>
        /// </summary>
        public void Copy(string source, string target)
        {
            // Without the overwrite flag, an existing target file makes File.Copy throw
            // IOException.
            System.IO.File.Copy(source, target);
        }

        /// <summary>
        /// Represents <see cref="IFileSystemService.Copy(string,string,bool)"/>
        /// </summary>
        public void Copy(string source, string target, bool overwrite)
        {
            System.IO.File.Copy(source, target, overwrite);
        }


        /// <summary>
        /// Copies from the source's current position to its end in 16 KB chunks. Neither stream is
        /// rewound, flushed or disposed here. For example, 40 KB of data is read as 16 KB, 16 KB
        /// and 8 KB, and the next read returns 0, which ends the loop.
        /// </summary>
        public void Copy(Stream sourceStream, Stream destinationStream)
        {
            const int bufferSize = 16 * 1024;
            var buffer = new byte[bufferSize];
            int read;

            do
            {
                read = sourceStream.Read(buffer, 0, buffer.Length);

                // Read may return fewer bytes than requested, so only the count actually read is
                // written.
                if (read > 0)
                {
                    destinationStream.Write(buffer, 0, read);
                }
            } while (read > 0);

        }

        /// <summary>
        /// With recursive false, deleting a directory that is not empty throws IOException.
        /// </summary>
        public void DeleteDirectory(string path, bool recursive)
        {
            Directory.Delete(path, recursive);
        }

        public void CopyFiles(string sourceFolder, string targetFolder, string pattern)
        {
            DirectoryInfo d = new DirectoryInfo(sourceFolder);
            foreach (var file in d.GetFiles(pattern))
            {
                // Matches pattern against top-level files only. Each target path is targetFolder,
                // a backslash and the file name, and any existing file there is overwritten.
                file.CopyTo(targetFolder + @"\" + file.Name, true);
            }
        }

        public void MoveFile(string sourceFileName, string destinationFileName)
        {
            System.IO.File.Move(sourceFileName,destinationFileName);
        }

        /// <summary>
        /// Path.GetTempFileName creates an empty file on disk and returns its full path.
        /// </summary>
        public string GetTempFileName()
        {
            return Path.GetTempFileName();
        }

        /// <summary>
        /// Tries to open the file for reading with FileShare.None. If the open succeeds, the using
        /// block closes the handle right away and the method reports false. Any IOException reports
        /// true; FileNotFoundException derives from IOException, so a missing file also reports
        /// true. All other exceptions, such as an access denial, report false.
        /// </summary>
        public bool IsFileInUse(string filePath)
        {
            try
            {
                using (System.IO.File.Open(filePath, FileMode.Open, FileAccess.Read, FileShare.None))
                {
                    return false;
                }
            }
            catch (IOException)
            {
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Path.GetTempPath returns the current user's temporary directory, ending with a directory
        /// separator.
        /// </summary>
        public string TempPath => Path.GetTempPath();
    }
}
