using System.Collections.Generic;
using System.Text;

namespace DorroZa.Services
{
    /// <summary>
    /// Writes and reads CSV files, either as a whole or row by row.
    /// </summary>
    public interface ICsvIo
    {
        void Export(string filePath, IEnumerable<string> headers, IEnumerable<IEnumerable<string>> rows);
        /// <summary>
        /// Each inner sequence holds the cells of one record.
        /// </summary>
        IEnumerable<IEnumerable<string>> Import(string filePath, string delimiter, Encoding encoding, bool fileHasHeaders);
        void Append(string filePath, IEnumerable<string> row);
        int CountRecords(string filePath);
        ICsvIoStream CreateNewStream(string filePath, IEnumerable<string> headers);
        ICsvIoStream CreateAppendStream(string filePath);
    }
}
