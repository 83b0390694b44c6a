/*
 * Drives the CSV device-import dialog. Choosing a file, delimiter or encoding re-reads the file
 * into a grid of Record cells, padded to a common width. The Column list is then grown or shrunk
 * to match that width, and each cell is classified by the properties its text could hold. Each
 * Column's chosen property decides which cells are valid, and Column calls ClassifyRecords back
 * after each change. On import, every fully valid row becomes an unknown, vendor or OEM device
 * node through the injected factories, with mapped cell values copied onto it.
 */
using System;
using System.Net;
using System.Text;
using GalaSoft.MvvmLight.CommandWpf;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Input;
using ICommand = System.Windows.Input.ICommand;
using log4net;
using VendorBranding;
using DeviceDescription = VendorBranding.DeviceDescription;
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services;

namespace DorroZa.Gui.ViewModels.Dialogs.DeviceImport
{
    public class DialogViewModel : DialogViewModelBase, IDialogViewModel
    {
        private readonly IDialogService m_dialogService;
        private readonly ILog m_log;
        private readonly ICsvIo m_csvIo;
        private readonly IOemDeviceNodeFactory m_oemDeviceNodeFactory;
        private readonly IVendorDeviceNodeFactory m_vendorDeviceNodeFactory;
        private readonly IUnknownDeviceNodeFactory m_unknownDeviceNodeFactory;
        private readonly INetwork m_network;
        private readonly IVendor m_vendor;

        /// <summary>
        /// Shared with every Column as its pick list. The first entry, with an empty label, means
        /// unmapped; new and cleared columns select it through Single lookups, which need exactly
        /// one such entry.
        /// </summary>
        public DevicePropertyViewModel[] AvailableDeviceProperties { get; } = {
            new DevicePropertyViewModel { Label = "", Property = DeviceProperty.Null },
            new DevicePropertyViewModel { Label = "IP Address", Property = DeviceProperty.IpAddress },
            new DevicePropertyViewModel { Label = "Netmask", Property = DeviceProperty.Netmask },
            new DevicePropertyViewModel { Label = "MAC Address", Property = DeviceProperty.MacAddress },
            new DevicePropertyViewModel { Label = "Hostname", Property = DeviceProperty.Hostname },
            new DevicePropertyViewModel { Label = "Location", Property = DeviceProperty.Location },
            new DevicePropertyViewModel { Label = "Family", Property = DeviceProperty.Family },
            new DevicePropertyViewModel { Label = "Model", Property = DeviceProperty.Model },
        };

        public DialogViewModel(IDialogService dialogService, ILog log, ICsvIo csvIo, INetwork network, IOemDeviceNodeFactory oemDeviceNodeFactory, IVendorDeviceNodeFactory vendorDeviceNodeFactory, IUnknownDeviceNodeFactory unknownDeviceNodeFactory, IVendor vendor)
        {
            if (dialogService == null) throw new System.ArgumentNullException(nameof(dialogService));
            if (log == null) throw new System.ArgumentNullException(nameof(log));
            if (csvIo == null) throw new System.ArgumentNullException(nameof(csvIo));
            if (network == null) throw new System.ArgumentNullException(nameof(network));
            if (oemDeviceNodeFactory == null) throw new System.ArgumentNullException(nameof(oemDeviceNodeFactory));
            if (vendorDeviceNodeFactory == null) throw new System.ArgumentNullException(nameof(vendorDeviceNodeFactory));
            if (unknownDeviceNodeFactory == null) throw new System.ArgumentNullException(nameof(unknownDeviceNodeFactory));
            if (vendor == null) throw new System.ArgumentNullException(nameof(vendor));
            m_dialogService = dialogService;
            m_log = log;
            m_csvIo = csvIo;
            m_network = network;
            m_oemDeviceNodeFactory = oemDeviceNodeFactory;
            m_vendorDeviceNodeFactory = vendorDeviceNodeFactory;
            m_unknownDeviceNodeFactory = unknownDeviceNodeFactory;
            m_vendor = vendor;
            // Default delimiter is the semicolon; Single throws unless the delimiter table holds
            // exactly one ";" entry.
            m_currentDelimiter = m_availableDelimiters.Single(d => d.Value == ";");
            // All encodings the runtime reports, sorted by display name for the encoding picker.
            m_availableEncodings = Encoding.GetEncodings().Select(ei => ei.GetEncoding()).OrderBy(e => e.EncodingName).ToArray();
            // Default encoding is code page 65001; Single throws unless exactly one listed
            // encoding has it.
            m_currentEncoding = m_availableEncodings.Single(e => e.CodePage == 65001);
            // Starts empty before any file is read, so UpdateRecordHeaders can grow this list in
            // place.
            Columns = new List<Column>();
        }

        private string m_filePath;
        public string FilePath
        {
            set
            {
                if (string.Equals(m_filePath, value, System.StringComparison.Ordinal)) return;
                // The path is stored only when the read succeeds. On failure ReadRecords has
                // already shown the error, and the previous path and rows stay, because m_rows is
                // replaced only after the CSV import returns.
                if (ReadRecords(value))
                {
                    m_filePath = value;
                    RaisePropertyChanged(nameof(FilePath));
                }
            }

            get
            {
                return m_filePath;
            }
        }

        public ICommand BrowseFile
        {
            // A new command is built on each get; it simply opens the file picker.
            get { return new RelayCommand(DoBrowseFile); }
        }

        private Delimiter[] m_availableDelimiters = new[] {
            new Delimiter { Value = ";", DisplayString = "; (semicolon)" },
            new Delimiter { Value = ",", DisplayString = ", (comma)" },
            new Delimiter { Value = "\t", DisplayString = "(tab)" },
        };

        /// <summary>
        /// Defaults to treating the first CSV row as column headers.
        /// </summary>
        private bool m_fileHasHeaders = true;

        /// <summary>
        /// Every parsed row, including a header row, each padded by MakeRecords to the widest row's
        /// width.
        /// </summary>
        private IList<Record[]> m_rows = new List<Record[]>();
        public IEnumerable<Record[]> Rows
        {
            // Hides the first row when it holds headers, so display and validity checks see only
            // data rows.
            get { return m_rows.Skip(m_fileHasHeaders ? 1 : 0); }
        }

        private IList<Column> m_columns;
        public IList<Column> Columns
        {
            get
            {
                return m_columns;
            }
            private set
            {
                if (Equals(m_columns, value)) return;
                m_columns = value;
                // Both the device list and the import command's availability depend on the column
                // mapping, so they are refreshed along with it.
                RaisePropertyChanged("ImportedDevices");
                RaisePropertyChanged("Import");
                RaisePropertyChanged(nameof(Columns));
            }
        }

        private IEnumerable<Encoding> m_availableEncodings;
        public IEnumerable<Encoding> AvailableEncodings { get { return m_availableEncodings; } }

        /// <summary>
        /// True once a read has produced at least one row, header rows included.
        /// </summary>
        public bool HasDataLoaded { get { return m_rows.Count > 0; } }

        private bool m_hasImportedDevices;
        public bool HasImportedDevices
        {
            get { return m_hasImportedDevices; }
            // Set only by DoImport, just before the dialog closes, after the user has accepted.
            private set
            {
                if (m_hasImportedDevices == value) return;
                m_hasImportedDevices = value;
                RaisePropertyChanged(nameof(HasImportedDevices));
            }
        }

        private Encoding m_currentEncoding;
        public Encoding CurrentEncoding
        {
            get { return m_currentEncoding; }
            set
            {
                if (Equals(m_currentEncoding, value)) return;
                m_currentEncoding = value;
                RaisePropertyChanged(nameof(CurrentEncoding));
                // Re-reads the current file with the new encoding. The result is ignored, so a
                // failed read leaves the old rows while the new encoding stays selected.
                if (FilePath != null) ReadRecords(FilePath);
            }
        }

        public IEnumerable<Delimiter> AvailableDelimiters { get { return m_availableDelimiters; } }

        public IEnumerable<IDeviceNode> ImportedDevices
        {
            get
            {
                // Deferred query: each enumeration keeps only rows whose every cell is valid and
                // builds one node per row, so new node objects are created each time, using the
                // current mapping.
                return from row in m_rows
                       where IsValidRecord(row)
                       select BuildDevice(row);
            }
        }

        private Delimiter m_currentDelimiter;
        public Delimiter CurrentDelimiter
        {
            get { return m_currentDelimiter; }
            set
            {
                if (Equals(m_currentDelimiter, value)) return;
                m_currentDelimiter = value;
                RaisePropertyChanged(nameof(CurrentDelimiter));
                // Re-reads with the new delimiter, because the delimiter changes how many cells
                // each row has.
                if (FilePath != null) ReadRecords(FilePath);
            }
        }

        public bool FileHasHeaders
        {
            get { return m_fileHasHeaders; }
            set
            {
                if (m_fileHasHeaders == value) return;
                m_fileHasHeaders = value;
                RaisePropertyChanged(nameof(Rows));
                RaisePropertyChanged(nameof(Import));
                RaisePropertyChanged(nameof(FileHasHeaders));
                // The header row keeps its cells, but the column captions switch between the first
                // row's text and "???".
                UpdateRecordHeaders();
            }
        }

        public ICommand Import
        {
            get { return new RelayCommand(DoImport, CanImport); }
        }

        private void DoImport()
        {
            // Only data rows are checked. If any cell is invalid the user must confirm before
            // partial import; No or closing the box aborts and leaves the dialog open.
            if (Rows.Any(row => row.Any(record => !record.IsValid)))
            {
                MessageBoxResult result = m_dialogService.MessageBox("At least one records is not valid. Would you like to proceed\r\nanyway? Valid records will be imported, and invalid ones will not.", "Invalid records exist", MessageBoxButton.YesNo, MessageBoxResult.No, MessageBoxImage.Warning);
                if (result != MessageBoxResult.Yes) return;
            }
            HasImportedDevices = true;
            CloseDialog.Execute(null);
        }

        private bool CanImport()
        {
            // Import needs at least one data row with every cell valid and some column mapped to
            // IP Address. Example: two rows, one fully valid, and column 0 mapped to IP gives
            // true; with no IP column it gives false.
            if (!Rows.Any(row => row.All(record => record.IsValid))) return false;
            return Columns.Any(ca => ca.SelectedDeviceProperty.Property == DeviceProperty.IpAddress);
        }

        private void DoBrowseFile()
        {
            // Opens in the user's Personal folder and offers CSV, SKV, text and all-files filters.
            // A null result means the user cancelled.
            string newFilePath = m_dialogService.OpenFileDialog(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "", "*.csv", "CSV files (*.csv)|*.csv|SKV files (*.skv)|*.skv|Text files (*.txt)|*.txt|All files (*.*)|*.*");
            if (newFilePath == null) return;
            // Goes through the FilePath setter, which reads the file and keeps the path only if
            // reading succeeds.
            FilePath = newFilePath;
        }

        private bool ReadRecords(string filePath)
        {
            // A null path clears the grid instead of reading.
            if (filePath == null) m_rows = new List<Record[]>();
            else
            {
                try
                {
                    // Each parsed row is materialized to a string array so MakeRecords can read
                    // lengths and index cells.
                    List<string[]> rows = (from row in m_csvIo.Import(filePath, m_currentDelimiter.Value, m_currentEncoding, false) select row.ToArray()).ToList();
                    m_rows = MakeRecords(rows);
                }
                catch (System.Exception e)
                {
                    // Any exception from reading or parsing is logged and shown; false tells
                    // FilePath not to adopt the path.
                    m_log.Error("Failed to read CSV file.", e);
                    m_dialogService.MessageBox($"Failed to read file: {e.Message}", "Error", MessageBoxButton.OK, MessageBoxImage.Error);
                    return false;
                }
            }

            // Order matters: Columns must first hold at least as many entries as the widest row,
            // because ClassifyRecords indexes Columns by cell position.
            UpdateRecordHeaders();

            // Classify each record.
            ClassifyRecords();

            RaisePropertyChanged(() => Rows);
            RaisePropertyChanged(() => HasDataLoaded);

            return true;
        }

        /// <summary>
        /// Pads short rows with empty cells and trims every cell. Example: rows of 3 and 2 fields
        /// both become 3 records, the second row's last cell holding "". No rows gives an empty
        /// list, which avoids calling Max on an empty sequence.
        /// </summary>
        private IList<Record[]> MakeRecords(IList<string[]> rows)
        {
            if (rows.Count == 0) return new List<Record[]>();

            List<Record[]> records = new List<Record[]>();
            int columnCount = rows.Max(row => row.Length);
            foreach (string[] row in rows)
            {
                Record[] rowRecords = new Record[columnCount];
                for (int i = 0; i < columnCount; i++)
                {
                    rowRecords[i] = new Record {
                        Text = (i >= row.Length) ? "" : row[i].Trim()
                    };
                }
                records.Add(rowRecords);
            }

            return records;
        }

        /// <summary>
        /// Four dot-separated groups of one to three digits, anchored at both ends, so shorter
        /// forms are rejected before IPAddress.TryParse sees them.
        /// </summary>
        private static readonly Regex s_rxIpv4 = new Regex(@"^[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}$", RegexOptions.Singleline | RegexOptions.Compiled);

        /// <summary>
        /// Called after every read and by Column after each mapping change. Each cell gets its
        /// column by position and a newly built classification list. Because that list is a new
        /// instance, the Record setter always raises IsValid, and the grid refreshes even when the
        /// text did not change.
        /// </summary>
        internal void ClassifyRecords()
        {
            foreach (Record[] row in m_rows)
            {
                for (int i = 0; i < row.Length; i++)
                {
                    // Relies on UpdateRecordHeaders having made Columns at least as wide as every
                    // row.
                    row[i].Column = Columns[i];
                    // Reads through Record.Text, so an empty cell is classified from its display
                    // text rather than from "".
                    row[i].Classification = ClassifyValue(row[i].Text);
                }
            }
        }

        private IList<DeviceProperty> ClassifyValue(string text)
        {
            // These five properties accept any text, so a cell in a column mapped to one of them
            // is always valid.
            List< DeviceProperty> classifications = new List<DeviceProperty>() { DeviceProperty.Null, DeviceProperty.Hostname, DeviceProperty.Location, DeviceProperty.Family, DeviceProperty.Model };

            // Check IP address.
            IPAddress address;
            if (s_rxIpv4.IsMatch(text) && IPAddress.TryParse(text, out address))
            {
                classifications.Add(DeviceProperty.IpAddress);
                classifications.Add(DeviceProperty.Netmask);
            }

            // Check MAC address.
            if (MacAddress.IsValid(text))
            {
                classifications.Add(DeviceProperty.MacAddress);
            }

            return classifications;
        }

        private void UpdateRecordHeaders()
        {
            if (m_rows.Count == 0)
            {
                // No rows means no columns.
                Columns = new List<Column>();
            }
            else
            {
                // Extend or shrink the Columns list to match the number of cells in the CSV rows.
                int columnCount = m_rows.Max(row => row.Length);
                // Shrinking replaces the list through the setter; growing adds to the existing
                // list, so existing mappings survive a re-read that keeps or widens the width.
                if (columnCount < Columns.Count)
                {
                    Columns = Columns.Take(columnCount).ToList();
                }
                else
                {
                    for (int i = Columns.Count; i < columnCount; i++)
                    {
                        // New columns start unmapped, share the dialog's pick list and point at
                        // the current Columns list for duplicate clearing.
                        Column heading = new Column(this, AvailableDeviceProperties.Single(dp => dp.Property == DeviceProperty.Null)) {
                            AvailableDeviceProperties = AvailableDeviceProperties,
                            HeaderFromCsvFile = "",
                            ParentCollection = Columns,
                        };
                        Columns.Add(heading);
                    }
                }

                for (int i = 0; i < Columns.Count; i++)
                {
                    // With headers on, captions come from the first row's cells; otherwise, or
                    // past that row's width, the caption is "???".
                    if (m_fileHasHeaders && i < m_rows[0].Length) Columns[i].HeaderFromCsvFile = m_rows[0][i].Text;
                    else Columns[i].HeaderFromCsvFile = "???";
                }
            }
            RaisePropertyChanged(() => Columns);
        }

        /// <summary>
        /// Pairs Columns and cells by position: column i fills the property it maps from cell i,
        /// and unmapped columns are skipped.
        /// </summary>
        private IDeviceNode BuildDevice(Record[] record)
        {
            IDeviceNode device;
            device = CreateDeviceObject(record);
            int i = 0;
            foreach (Column heading in Columns)
            {
                if (heading.SelectedDeviceProperty.Property != DeviceProperty.Null)
                {
                    // Only fully valid rows reach here from ImportedDevices, so IP and netmask
                    // cells have passed the dotted-quad check before MapProperty parses them.
                    MapProperty(device, heading.SelectedDeviceProperty.Property, record[i].Text);
                }
                i++;
            }
            return device;
        }

        /// <summary>
        /// Returns the trimmed text of the first column mapped to the property, or null when none
        /// is mapped; duplicate clearing in Column keeps such mappings to at most one column.
        /// </summary>
        private string GetColumnText(Record[] record, DeviceProperty property)
        {
            Column column = Columns.FirstOrDefault(c => c.SelectedDeviceProperty.Property == property);
            if (column == null) return null;
            int columnIndex = Columns.IndexOf(column);
            return record[columnIndex].Text.Trim();
        }
        private string GetMacAddressText(Record[] record)
        {
            return GetColumnText(record, DeviceProperty.MacAddress);
        }

        private string GetModelText(Record[] record)
        {
            return GetColumnText(record, DeviceProperty.Model);
        }

        private string GetFamilyText(Record[] record)
        {
            return GetColumnText(record, DeviceProperty.Family);
        }

        private IDeviceNode CreateDeviceObject(Record[] record)
        {
            // This device is unknown if there is no recognizable MAC address.
            string macAddressText = GetMacAddressText(record);
            // Unknown when no column maps MAC Address, or when the MAC text starts with none of
            // the vendor's native prefixes (case-insensitive). Every node type is created with no
            // ports.
            if (macAddressText == null || !m_vendor.Devices.NativeMacPrefixes.Any(prefix => macAddressText.StartsWith(prefix, StringComparison.OrdinalIgnoreCase))) return m_unknownDeviceNodeFactory.Create(m_network, new IUnknownPort[0]);

            // A native MAC prefix alone is not enough: the model or family must also resolve to a
            // non-OEM description, otherwise an OEM node is built.
            if (IsVendorDevice(record)) return m_vendorDeviceNodeFactory.Create(m_network, new IVendorPort[0]);
            return m_oemDeviceNodeFactory.Create(m_network, new IOemPort[0]);
        }

        /// <summary>
        /// A model match wins over a family match, and the first matching description decides;
        /// names compare case-insensitively. With no match, or neither column mapped, the result is
        /// false.
        /// </summary>
        private bool IsVendorDevice(Record[] record)
        {
            string model = GetModelText(record);
            string family = GetFamilyText(record);
            if (model != null)
            {
                DeviceDescription matchingModel = m_vendor.Devices.DeviceDescriptions.FirstOrDefault(dd => dd.ModelNames.Any(m => string.Equals(m, model, StringComparison.OrdinalIgnoreCase)));
                if (matchingModel != null) return !matchingModel.IsOem;
            }
            if (family != null)
            {
                DeviceDescription matchingFamily = m_vendor.Devices.DeviceDescriptions.FirstOrDefault(dd => string.Equals(dd.Family, family, StringComparison.OrdinalIgnoreCase));
                if (matchingFamily != null) return !matchingFamily.IsOem;
            }
            return false;
        }

        private bool IsValidRecord(Record[] record)
        {
            return record.All(cell => cell.IsValid);
        }

        /// <summary>
        /// Copies one cell into the node. An unmapped property matches no case and leaves the node
        /// unchanged.
        /// </summary>
        private void MapProperty(IDeviceNode device, DeviceProperty property, string stringValue)
        {
            switch (property)
            {
                case DeviceProperty.IpAddress:
                    device.IPAddress = IPAddress.Parse(stringValue);
                    break;
                case DeviceProperty.Netmask:
                    device.Netmask = IPAddress.Parse(stringValue);
                    break;
                case DeviceProperty.MacAddress:
                    device.ChassisId = LldpChassisId.MacAddress(stringValue);
                    break;
                case DeviceProperty.Hostname:
                    device.Hostname = stringValue;
                    break;
                case DeviceProperty.Location:
                    device.Location = stringValue;
                    break;
                case DeviceProperty.Family:
                    device.Family = stringValue;
                    break;
                case DeviceProperty.Model:
                    device.Model = stringValue;
                    break;
            }
        }
    }
}
