/*
 * Abstracts stream creation so CsvIo can open new or appending CSV streams.
 */
namespace DorroZa.Services {
    public interface ICsvIoStreamFactory {
        ICsvIoStream Create(string filePath, bool append);
    }
}
