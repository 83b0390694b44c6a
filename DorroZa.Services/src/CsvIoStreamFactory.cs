/*
 * Creates CsvIoStream instances bound to the file system service given at construction, so callers
 * choose only the path and whether to append or overwrite; a null service is rejected up front.
 */
using System;
using DorroZa.Common;

namespace DorroZa.Services {
    public class CsvIoStreamFactory : ICsvIoStreamFactory {

        private readonly IFileSystemService m_fileSystemService;

        public CsvIoStreamFactory(IFileSystemService fileSystemService) {
            if (fileSystemService == null) {
                throw new ArgumentNullException("fileSystemService");
            }
            m_fileSystemService = fileSystemService;
        }

        public ICsvIoStream Create(string filePath, bool append) {
            return new CsvIoStream(filePath, append, m_fileSystemService);
        }
    }
}
