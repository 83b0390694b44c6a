namespace DorroZa.Services
{
    /// <summary>
    /// Creates a CSV stream that either replaces the file or appends to it.
    /// </summary>
    public interface ICsvIoStreamFactory
    {
        ICsvIoStream Create(string filePath, bool append);
    }
}
