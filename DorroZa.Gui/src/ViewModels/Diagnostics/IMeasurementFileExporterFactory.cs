/*
 * Creates a measurement file exporter for the path passed in.
 */
namespace DorroZa.Gui.ViewModels.Diagnostics
{
    public interface IMeasurementFileExporterFactory
    {
        IMeasurementFileExporter Create(string path);
    }
}
