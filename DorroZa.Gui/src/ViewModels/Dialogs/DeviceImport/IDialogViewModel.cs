/*
 * Device import from a delimited text file. The user sets a file path, encoding, delimiter and
 * header flag, and the loaded data is shown as Rows and Columns. Import fills ImportedDevices.
 */
using System.Collections.Generic;
using System.Text;
using System.Windows.Input;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.Dialogs.DeviceImport
{
    public interface IDialogViewModel : IDialogViewModelBase
    {
        string FilePath { get; set; }
        ICommand BrowseFile { get; }
        IEnumerable<Record[]> Rows { get; }
        IList<Column> Columns { get; }
        IEnumerable<Encoding> AvailableEncodings { get; }
        /// <summary>
        /// Flags for loaded and imported data, which the view can bind to enable later steps.
        /// </summary>
        bool HasDataLoaded { get; }
        bool HasImportedDevices { get; }
        Encoding CurrentEncoding { get; set; }
        IEnumerable<Delimiter> AvailableDelimiters { get; }
        IEnumerable<IDeviceNode> ImportedDevices { get; }
        /// <summary>
        /// Device properties a column can be mapped to, presented as view models.
        /// </summary>
        DevicePropertyViewModel[] AvailableDeviceProperties { get; }
        Delimiter CurrentDelimiter { get; set; }
        bool FileHasHeaders { get; set; }
        ICommand Import { get; }
    }
}
