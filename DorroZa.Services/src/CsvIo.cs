using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using CsvHelper;
using CsvHelper.Configuration;
using DorroZa.Common;

namespace DorroZa.Services {

    /// <summary>
    /// Reads CSV through CsvHelper and writes it through ICsvIoStream. The writer always uses ';'
    /// and UTF-8, while Import takes whatever delimiter and encoding it is given.
    /// </summary>
    public class CsvIo : ICsvIo {

        private readonly IFileSystemService m_fileSystemService;
        private readonly ICsvFactory m_csvFactory;
        private readonly ICsvIoStreamFactory m_csvIoStreamFactory;

        public CsvIo(IFileSystemService fileSystemService, ICsvFactory csvFactory,
            ICsvIoStreamFactory csvIoStreamFactory) {
            if (fileSystemService == null) {
                throw new ArgumentNullException("fileSystemService");
            }
            if (csvFactory == null) {
                throw new ArgumentNullException("csvFactory");
            }
            if (csvIoStreamFactory == null) {
                throw new ArgumentNullException("csvIoStreamFactory");
            }
            m_fileSystemService = fileSystemService;
            m_csvFactory = csvFactory;
            m_csvIoStreamFactory = csvIoStreamFactory;
        }

        /// <summary>
        /// Instantly exports a certain set of records, returns after exporting all records.
        /// </summary>
        /// <param name="filePath">File to save to.</param>
        /// <param name="headers">Set of headers.</param>
        /// <param name="rows">Set of rows. Each element of row is one cell.</param>
        public void Export(string filePath, IEnumerable<string> headers, IEnumerable<IEnumerable<string>> rows) {
            if (filePath == null) {
                throw new ArgumentNullException("filePath");
            }
            if (headers == null) {
                throw new ArgumentNullException("headers");
            }
            if (rows == null) {
                throw new ArgumentNullException("rows");
            }
            // The stream is disposed even if enumerating rows or writing a row throws, so a
            // partial file may be left on disk.
            using (var stream = CreateNewStream(filePath, headers)) {
                foreach (var row in rows) {
                    stream.Write(row);
                }
            }
        }

        /// <summary>
        /// Imports a CSV file, returns all of its records.
        /// </summary>
        /// <param name="filePath">File to import from.</param>
        /// <param name="delimiter">CSV delimiter.</param>
        /// <param name="encoding">Character encoding of the file.</param>
        /// <param name="fileHasHeaders">Denotes if the file has headers as the first row.</param>
        public IEnumerable<IEnumerable<string>> Import(string filePath, string delimiter, Encoding encoding, bool fileHasHeaders) {
            // This is an iterator, so nothing is opened until enumeration begins, and the reader
            // stays open until enumeration finishes or is disposed. Passing a null filePath is not
            // rejected here.
            using (var reader = m_fileSystemService.NewStreamReader(filePath, encoding)) {
                var cp = m_csvFactory.CreateParser(reader, new CsvConfiguration {
                    Delimiter = delimiter,
                    Encoding = encoding,
                    DetectColumnCountChanges = false
                });

                var firstRow = true;
                var record = cp.Read();
                while (record != null) {
                    // Only the very first physical record is skipped as headers; blank rows are
                    // dropped in both cases.
                    if ((!firstRow) || (!fileHasHeaders)) {
                        if (!IsEmpty(record)) {
                            yield return record;
                        }
                    }
                    record = cp.Read();
                    // This flag is cleared after the first read whether or not that record was
                    // yielded.
                    firstRow = false;
                }
            }
        }

        /// <summary>
        /// Instantly appends a row of records onto a file, returns after exporting the record.
        /// </summary>
        /// <remarks>
        /// This function is suited for emitting a small number of records as part of a multithreaded module,
        /// where a large number of records isn't fed into it at once.
        /// </remarks>
        /// <param name="filePath">File to append to.</param>
        /// <param name="row">Row of values. Each element of cell is one cell.</param>
        public void Append(string filePath, IEnumerable<string> row) {
            if (filePath == null) {
                throw new ArgumentNullException("filePath");
            }
            if (row == null) {
                throw new ArgumentNullException("row");
            }

            // A new stream is opened and closed for each row, so every call writes its row before
            // returning.
            using (var stream = CreateAppendStream(filePath)) {
                stream.Write(row);
            }
        }

        /// <summary>
        /// Counts the amount of (valid) lines in a CSV file. If the CSV file contains multi line cell content,
        /// the count will be lower than the actual number of records. Returns zero if the file doesn't exist.
        /// </summary>
        /// <param name="filePath">File to count records on.</param>
        /// <returns>Count of records.</returns>
        public int CountRecords(string filePath) {
            if (filePath == null) {
                throw new ArgumentNullException("filePath");
            }
            if (!m_fileSystemService.FileExists(filePath)) {
                return 0;
            }
            var count = 0;
            // The count is of raw text lines, so a header line and blank lines are included.
            // FileShare.None makes this fail while another stream, such as an open CsvIoStream,
            // holds the file.
            using (var reader = new StreamReader(m_fileSystemService.OpenFileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.None), Encoding.UTF8)) {
                while (reader.ReadLine() != null) {
                    count++;
                }
            }
            return count;
        }

        public ICsvIoStream CreateNewStream(string filePath, IEnumerable<string> headers) {
            var stream = m_csvIoStreamFactory.Create(filePath, false);
            // Once the stream is handed back, disposing it is the caller's job. If writing the
            // headers fails, it is disposed here so the file handle is not leaked.
            try {
                stream.Write(headers);
            } catch {
                stream.Dispose();
                throw;
            }
            return stream;
        }

        public ICsvIoStream CreateAppendStream(string filePath) {
            return m_csvIoStreamFactory.Create(filePath, true);
        }

        private bool IsEmpty(string[] record) {
            if (record.Length == 0) {
                return true;
            }
            // A record whose cells are all empty strings counts as empty, for example ["", ""].
            return record.All(r => r.Length == 0);
        }
    }
}
