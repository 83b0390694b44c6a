/*
 * Checks the CSV export of diagnostic measurements. Two readings come from sibling descriptors in
 * the same nested group, and each must get its own descriptor text in the file. The exporter
 * writes through real CSV and file system services into a temp folder. The same CsvIo then reads
 * the file back for the assertions.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using DorroZa.Common;
using DorroZa.Diagnostics;
using DorroZa.Diagnostics.Descriptors;
using DorroZa.Diagnostics.Probes.Snmp;
using DorroZa.Gui.ViewModels.Diagnostics;
using DorroZa.Services;
using DorroZa.Tests.Models;
using DorroZa.Tests.Services;
using Xunit;

namespace DorroZa.Tests.Diagnostics
{
    public class MeasurementFileExporterTests : IDisposable
    {
        private readonly TempFolder m_folder = new TempFolder();

        public void Dispose() => m_folder.Dispose();

        [Fact]
        public void Measurements_of_one_group_are_told_apart_in_the_csv()
        {
            var kit = new ModelKit();
            var node = kit.Add(kit.VendorDevice("192.168.2.200"));
            node.Hostname = "sw-1";
            var measurementFactory = new MeasurementFactory();
            var port1 = new ConcreteMeasurementDescriptor("1", Unit.Dbm, new SfpPortRxPowerProbe(1, measurementFactory));
            var port2 = new ConcreteMeasurementDescriptor("2", Unit.Dbm, new SfpPortRxPowerProbe(2, measurementFactory));
            // The group path is "SFP information" > "RX power" > port name. The expected column
            // text joins these parts with ", ", so the leaf name is what tells the two rows apart.
            var sfp = new MeasurementDescriptorGroup("SFP information", new[] { new MeasurementDescriptorGroup("RX power", new[] { port1, port2 }) });
            var device = new DeviceDescriptor(node, new[] { sfp });
            var file = Path.Combine(m_folder.Path, "diagnostics.csv");
            var fileSystem = new FileSystemService();
            var csv = new CsvIo(fileSystem, new CsvHelper.CsvFactory(), new CsvIoStreamFactory(fileSystem));

            // The file is read only after this using block ends, so the exporter has been disposed
            // before Import opens it.
            using (var exporter = new MeasurementFileExporter(file, csv, fileSystem))
            {
                // Both events carry the same UTC timestamp, so only the descriptor column and the
                // value column differ between the rows.
                var now = new DateTime(2024, 1, 1, 12, 0, 0, DateTimeKind.Utc);
                exporter.Write(new MeasurementEvent(device, measurementFactory.Create(-7.5), port1, now));
                exporter.Write(new MeasurementEvent(device, measurementFactory.Create(-9), port2, now));
            }

            // Reads the file back with ";" as separator and UTF-8. Each row becomes an array, so
            // columns are checked by position: index 5 holds the descriptor path and index 7 the
            // value.
            var rows = csv.Import(file, ";", Encoding.UTF8, true).Select(r => r.ToArray()).ToList();
            Assert.Equal(new[] { "SFP information, RX power, 1", "SFP information, RX power, 2" }, rows.Select(r => r[5]));
            // The values appear with a "." decimal point and no padding, so -9 is written as "-9",
            // not "-9.0".
            Assert.Equal(new[] { "-7.5", "-9" }, rows.Select(r => r[7]));
        }
    }
}
