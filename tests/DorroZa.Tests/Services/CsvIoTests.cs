/*
 * Round-trips device rows through the CSV service in a temporary folder. Rows are exported with a
 * header, optionally appended to, and imported with ";" as separator and UTF-8. The cells include
 * a semicolon, quotes, an empty string and a line break, which the writer must quote so that
 * import restores them unchanged.
 */
using System.IO;
using System.Linq;
using System.Text;
using DorroZa.Common;
using DorroZa.Services;
using Xunit;

namespace DorroZa.Tests.Services
{
    public class CsvIoTests : System.IDisposable
    {
        private readonly TempFolder m_folder = new TempFolder();
        private readonly CsvIo m_csv;

        public CsvIoTests()
        {
            var fileSystem = new FileSystemService();
            // The stream factory shares the same file system service as CsvIo.
            m_csv = new CsvIo(fileSystem, new CsvHelper.CsvFactory(), new CsvIoStreamFactory(fileSystem));
        }

        public void Dispose() => m_folder.Dispose();

        [Fact]
        public void Exported_device_list_imports_back_cell_for_cell()
        {
            var file = Path.Combine(m_folder.Path, "devices.csv");
            var rows = new[]
            {
                new[] { "192.168.2.200", "sw-1", "Lab; rack \"A\"", "V-212" },
                new[] { "192.168.2.201", "sw-2", "", "RFI-10" },
            };

            m_csv.Export(file, new[] { "IP", "Hostname", "Location", "Model" }, rows);
            // The appended row goes after the exported ones without a second header, as the counts
            // below show.
            m_csv.Append(file, new[] { "192.168.2.202", "sw-3", "hall", "L110" });

            // Import returns the three data rows, while CountRecords below counts four records,
            // the header included.
            var imported = m_csv.Import(file, ";", Encoding.UTF8, true).Select(r => r.ToArray()).ToList();

            Assert.Equal(3, imported.Count);
            Assert.Equal(rows[0], imported[0]);
            Assert.Equal(rows[1], imported[1]);
            Assert.Equal("sw-3", imported[2][1]);
            Assert.Equal(4, m_csv.CountRecords(file));
        }

        [Fact]
        public void Cells_with_line_breaks_or_quotes_but_no_semicolon_import_back_cell_for_cell()
        {
            var file = Path.Combine(m_folder.Path, "devices.csv");
            var rows = new[]
            {
                new[] { "192.168.2.200", "sw-1", "Hall 2\r\nRack 4", "V-212" },
                new[] { "192.168.2.201", "sw-2", "Rack \"B\"", "RFI-10" },
            };

            m_csv.Export(file, new[] { "IP", "Hostname", "Location", "Model" }, rows);

            var imported = m_csv.Import(file, ";", Encoding.UTF8, true).Select(r => r.ToArray()).ToList();

            // Whole rows compare equal, so both the CRLF and the quotes inside cells survive the
            // round trip.
            Assert.Equal(rows, imported);
        }
    }
}
