/*
 * Creates measurement file exporters for a path. The CSV and file system services are checked once
 * at construction, so each Create call needs only the path. Each call builds a new exporter, which
 * opens its own stream for that path.
 */
using System;

namespace DorroZa.Gui.ViewModels.Diagnostics
{
    public class MeasurementFileExporterFactory : IMeasurementFileExporterFactory
    {
        private readonly DorroZa.Services.ICsvIo m_csvIo;
        private readonly DorroZa.Common.IFileSystemService m_fileSystemService;

        public MeasurementFileExporterFactory(DorroZa.Services.ICsvIo csvIo, DorroZa.Common.IFileSystemService fileSystemService)
        {
            if (csvIo == null)
                throw new ArgumentNullException("csvIo");
            if (fileSystemService == null)
                throw new ArgumentNullException("fileSystemService");

            m_csvIo = csvIo;
            m_fileSystemService = fileSystemService;
        }

        public IMeasurementFileExporter Create(string path)
        {
            return new MeasurementFileExporter(path, m_csvIo, m_fileSystemService);
        }
    }
}
