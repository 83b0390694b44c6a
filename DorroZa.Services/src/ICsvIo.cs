using System.Collections.Generic;
using System.IO;
using System.Text;

namespace DorroZa.Services
{
    /// <summary>
    /// Each method states whether it finishes its writes before returning or hands back an open
    /// stream the caller must dispose.
    /// </summary>
    public interface ICsvIo
    {
        /// <summary>
        /// Instantly exports a certain set of records, returns after exporting all records.
        /// </summary>
        /// <param name="filePath">File to save to.</param>
        /// <param name="headers">Set of headers.</param>
        /// <param name="rows">Set of rows. Each element of row is one cell.</param>
        void Export(string filePath, IEnumerable<string> headers, IEnumerable<IEnumerable<string>> rows);
        /// <summary>
        /// Imports a CSV file, returns all of its records.
        /// </summary>
        /// <param name="filePath">File to import from.</param>
        /// <param name="delimiter">CSV delimiter.</param>
        /// <param name="encoding">Character encoding of the file.</param>
        /// <param name="fileHasHeaders">Denotes if the file has headers as the first row.</param>
        IEnumerable<IEnumerable<string>> Import(string filePath, string delimiter, Encoding encoding, bool fileHasHeaders);
        /// <summary>
        /// Instantly appends a row of records onto a file, returns after exporting the record.
        /// </summary>
        /// <remarks>
        /// This function is suited for emitting a small number of records as part of a multithreaded module,
        /// where a large number of records isn't fed into it at once.
        /// </remarks>
        /// <param name="filePath">File to append to.</param>
        /// <param name="row">Row of values. Each element of cell is one cell.</param>
        void Append(string filePath, IEnumerable<string> row);
        /// <summary>
        /// Counts the amount of (valid) lines in a CSV file. If the CSV file contains multi line cell content,
        /// the count will be lower than the actual number of records. Returns zero if the file doesn't exist.
        /// </summary>
        /// <param name="filePath">File to count records on.</param>
        /// <returns>Count of records.</returns>
        int CountRecords(string filePath);
        /// <summary>
        /// Creates a stream to write CSV data into the given file. If the target file doesn't exist, it's created.
        /// </summary>
        /// <param name="filePath">Path to the file.</param>
        /// <param name="headers">Headers.</param>
        /// <returns>Stream.</returns>
        ICsvIoStream CreateNewStream(string filePath, IEnumerable<string> headers);
        /// <summary>
        /// Creates a stream to append CSV data into the given target file. This assumes that the given file already exists
        /// and doesn't have to be created anew (and thus, send file headers anew).
        /// </summary>
        /// <param name="filePath">Target file.</param>
        /// <returns>Stream.</returns>
        ICsvIoStream CreateAppendStream(string filePath);
    }
}
