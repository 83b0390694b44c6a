/*
 * Writes measurement events to a CSV file, one row per Write call. The constructor either appends
 * to an existing file or creates a new file with a ten-column header, so the header is written
 * only when the file does not yet exist. Write flattens each event's device data, timestamps,
 * group path, keys, value, unit and comment into strings in header order. The stream opened in the
 * constructor stays open until Dispose, so every Write must come before disposal.
 */
using System;
using System.Linq;

namespace DorroZa.Gui.ViewModels.Diagnostics
{
    public class MeasurementFileExporter : IMeasurementFileExporter, IDisposable
    {
        /// <summary>
        /// Opened once in the constructor and released only in Dispose.
        /// </summary>
        private readonly DorroZa.Services.ICsvIoStream m_csvStream;

        public MeasurementFileExporter(string path, DorroZa.Services.ICsvIo csvIo, DorroZa.Common.IFileSystemService fileSystemService)
        {
            if (path == null)
                throw new ArgumentNullException("path");
            if (csvIo == null)
                throw new ArgumentNullException("csvIo");
            if (fileSystemService == null)
                throw new ArgumentNullException("fileSystemService");

            // An existing file gets no second header, and new rows go straight after its current
            // content in the same column order as a newly created file.
            if (fileSystemService.FileExists(path))
                m_csvStream = csvIo.CreateAppendStream(path);
            else
            {
                m_csvStream = csvIo.CreateNewStream(path, new[]
                {
                    "IP",
                    "Hostname",
                    "Location",
                    "Timestamp (UTC)",
                    "Timestamp (Local)",
                    "Measurement",
                    "Keys",
                    "Value",
                    "Unit",
                    "Comment"
                });
            }
        }

        /// <summary>
        /// Builds the group path from the outermost group inward, so groups "A" &gt; "B" with
        /// measurement "M" give "A, B, M". Without a parent, only the measurement's own name is used.
        /// </summary>
        private string FormatMeasurementText(DorroZa.Diagnostics.Descriptors.IConcreteMeasurementDescriptor measurement)
        {
            if (measurement.Parent == null)
                return measurement.Name;

            var parts = new System.Collections.Generic.List<DorroZa.Diagnostics.Descriptors.IAbstractMeasurementDescriptor>();
            parts.Add(measurement);
            for (DorroZa.Diagnostics.Descriptors.IMeasurementDescriptorGroup parent = measurement.Parent; parent != null; parent = parent.Parent)
            {
                parts.Insert(0, parent);
            }
            return string.Join(", ", parts.Select((DorroZa.Diagnostics.Descriptors.IAbstractMeasurementDescriptor p) => p.Name));
        }

        public void Write(DorroZa.Diagnostics.IMeasurementEvent @event)
        {
            // Field order must match the header columns. Null hostname, location, value and
            // comment become empty strings, so each row has ten fields. Timestamps use the
            // round-trip "O" format. The value uses the invariant culture, so its decimal
            // separator does not depend on the user's locale.
            m_csvStream.Write(new[]
            {
                @event.Device.IPAddress.ToString(),
                @event.Device.Hostname ?? "",
                @event.Device.Location ?? "",
                @event.TimestampUtc.ToString("O"),
                @event.TimestampUtc.ToLocalTime().ToString("O"),
                FormatMeasurementText(@event.Descriptor),
                string.Join(", ", @event.Descriptor.Keys),
                (@event.Measurement.Value?.ToString(System.Globalization.CultureInfo.InvariantCulture)) ?? "",
                @event.Descriptor.Unit.ToString(),
                @event.Measurement.Comment ?? ""
            });
        }

        public void Dispose()
        {
            m_csvStream.Dispose();
        }
    }
}
