using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using DorroZa.Common;

namespace DorroZa.Services {

    /// <summary>
    /// Facilitates exporting values to CSV - provides direct interface to appending a line to an existing CSV file.
    /// If the file doesn't exit, it's created. This class should be instantiated in a using statement.
    /// Can throw IOException.
    /// </summary>
    public class CsvIoStream : ICsvIoStream {

        /// <summary>
        /// The delimiter is fixed at ';', so Import has to be called with ";" to read files this
        /// class writes.
        /// </summary>
        private const string Delimiter = ";";
        private const string StringEscape = "\"";
        private const string EscapedStringEscape = StringEscape + StringEscape;

        private readonly Stream m_fileStream;
        private readonly StreamWriter m_writer;

        public CsvIoStream(string filePath, bool append, IFileSystemService fileSystemService) {
            if (filePath == null) {
                throw new ArgumentNullException("filePath");
            }
            if (fileSystemService == null) {
                throw new ArgumentNullException("fileSystemService");
            }

            // Create truncates any existing file, while Append adds to its end. FileShare.Read
            // lets other code read the file while it is being written.
            m_fileStream = fileSystemService.OpenFileStream(filePath, append ? FileMode.Append : FileMode.Create, FileAccess.Write, FileShare.Read);
            try {
                // A UTF-8 encoding with a BOM. When appending, the BOM may be written again at the
                // current position.
                m_writer = new StreamWriter(m_fileStream, new UTF8Encoding(true));
            } catch {
                // Releases the handle if the writer cannot be built, since Dispose will never run
                // for an object whose constructor failed.
                m_fileStream.Dispose();
                throw;
            }
        }

        public void Dispose() {
            Close();
        }

        /// <summary>
        /// Outputs a single CSV line.
        /// </summary>
        public void Write(IEnumerable<string> cells) {
            // Escape the strings (put double qoutes around them if there are semicolons, quotes or line breaks in the string)
            m_writer.WriteLine(string.Join(Delimiter, cells.Select(EscapeString)));
        }

        /// <summary>
        /// Outputs a single CSV line.
        /// </summary>
        public void Write(params string[] cells) {
            Write(cells as IEnumerable<string>);
        }

        public void Flush() {
            m_writer.Flush();
            m_fileStream.Flush();
        }

        public void Close() {
            // The writer is disposed first so buffered text is flushed before the file is closed.
            m_writer.Dispose();
            m_fileStream.Dispose();
        }

        private string EscapeString(string s) {
            if (s == null) {
                return string.Empty;
            }
            // Cells that contain ';', a quote or a line break are quoted. Other cells are
            // written as they are.
            if (!s.Contains(Delimiter) && !s.Contains(StringEscape) && !s.Contains("\n") && !s.Contains("\r")) {
                return s;
            }
            // Example: a;"b becomes "a;""b", with the embedded quote doubled inside the
            // surrounding quotes.
            return string.Format("{0}{1}{0}", StringEscape, s.Replace(StringEscape, EscapedStringEscape));
        }
    }
}
