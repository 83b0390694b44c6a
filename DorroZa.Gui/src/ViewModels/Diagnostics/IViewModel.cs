/*
 * Backs the diagnostics view. It holds the monitored devices and a selection, sample period
 * options, an OxyPlot plot with a reset-zoom command, optional CSV export with a path and a browse
 * command, start and stop commands, and preset legend colours. Concrete measurements are added to,
 * removed from, shown on and hidden from the view through the four methods at the end.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows.Input;
using System.Windows.Media;

namespace DorroZa.Gui.ViewModels.Diagnostics
{
    public interface IViewModel
    {
        IPlotViewModel Plot { get; }

        bool ExportCsvFile { get; set; }

        string CsvFilePath { get; set; }

        bool IsIdle { get; }

        ICommand BrowseExportCsvFile { get; }

        ICommand ResetZoom { get; }

        ICommand AddDevice { get; }

        ICommand StartMonitoring { get; }

        ICommand StopMonitoring { get; }

        ICommand RemoveSelectedDevices { get; }

        ICommand SelectMonitoredDevice { get; }

        IMonitoredDeviceViewModel SelectedMonitoredDevice { get; set; }

        IList<SamplePeriodLength> SamplePeriodLengthOptions { get; }

        SamplePeriodLength SelectedSamplePeriodLength { get; set; }

        ObservableCollection<IMonitoredDeviceViewModel> MonitoredDevices { get; }

        ObservableCollection<Color> PresetLegendColors { get; }

        /// <summary>
        /// shouldBeShown lets a measurement be added while still hidden. ShowMeasurement and
        /// HideMeasurement take the same argument type.
        /// </summary>
        void AddMeasurement(IConcreteMeasurementDescriptorViewModel concreteMeasurement, bool shouldBeShown);

        void RemoveMeasurement(IConcreteMeasurementDescriptorViewModel concreteMeasurement);

        void ShowMeasurement(IConcreteMeasurementDescriptorViewModel concreteMeasurement);

        void HideMeasurement(IConcreteMeasurementDescriptorViewModel concreteMeasurement);
    }
}
