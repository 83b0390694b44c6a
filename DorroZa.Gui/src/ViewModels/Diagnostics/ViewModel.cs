/*
 * Drives a live diagnostics chart for network devices picked from the current selection. The user
 * adds devices, and the device view models call AddMeasurement and RemoveMeasurement, which fill a
 * per-device measurement map and create or drop one value axis per unit. Starting builds one line
 * series per registered measurement, subscribes to the engine and optionally opens a CSV exporter.
 * Each engine event is then replayed on the UI thread as a plotted point, an optional annotation
 * and a CSV row. Stopping, a project change or removing devices tears this down in reverse, and
 * IsIdle gates which commands are enabled.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using ICommand = System.Windows.Input.ICommand;
using System.Windows.Media;
using DorroZa.ApplicationServices;
using DorroZa.Common;
using DorroZa.Diagnostics.Descriptors;
using DorroZa.Models;
using DorroZa.Models.PhysicalNetwork;
using Unit = DorroZa.Diagnostics.Unit;
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using log4net;
using OxyPlot;
using OxyPlot.Annotations;
using OxyPlot.Axes;
using OxyPlot.Series;
using IEngine = DorroZa.Diagnostics.IEngine;
using IMeasurementEvent = DorroZa.Diagnostics.IMeasurementEvent;
using LinearAxis = OxyPlot.Axes.LinearAxis;

namespace DorroZa.Gui.ViewModels.Diagnostics
{
  public class ViewModel : WeViewModelBase, IViewModel
  {
    private readonly IMonitoredDeviceViewModelFactory m_monitoredDeviceViewModelFactory;
    private readonly ISelectionService m_selectionService;
    private readonly IDialogService m_dialogService;
    private readonly ITimeProvider m_timeProvider;
    private readonly IEngine m_diagnosticsEngine;
    private readonly IUIThreadSynchronizer m_uiThreadSynchronizer;
    private readonly IMeasurementFileExporterFactory m_measurementFileExporterFactory;
    private readonly ILog m_log;
    private readonly ICommandLineSwitches m_commandLineSwitches;

    /// <summary>
    /// Holds the shared time axis plus one LinearAxis per unit in use; series are only present
    /// while monitoring is active.
    /// </summary>
    private readonly PlotModel m_plotModel;
    /// <summary>
    /// Kept as a field so start, incoming measurements and axis layout can reach the time axis
    /// directly and exclude it from value-axis positioning.
    /// </summary>
    private readonly DateTimeAxis m_timeAxis;
    /// <summary>
    /// Maps each monitored device to the measurements chosen on it; AddMeasurement creates an entry
    /// on first use and RemoveMeasurement drops the entry once its list is empty, so a device with
    /// no chosen measurements has no key here.
    /// </summary>
    private readonly IDictionary<IMonitoredDeviceViewModel, IList<IConcreteMeasurementDescriptorViewModel>> m_registeredMeasurements = new Dictionary<IMonitoredDeviceViewModel, IList<IConcreteMeasurementDescriptorViewModel>>();
    /// <summary>
    /// Non-null only between a start with CSV export enabled and the next stop, which disposes it;
    /// the event handler writes through it with a null check.
    /// </summary>
    private IMeasurementFileExporter m_measurementFileExporter;

    public ViewModel(IMonitoredDeviceViewModelFactory monitoredDeviceViewModelFactory, ISelectionService selectionService, IDialogService dialogService, ITimeProvider timeProvider, IEngine diagnosticsEngine, IMessenger messenger, IGlobalState globalState, IUIThreadSynchronizer uiThreadSynchronizer, IMeasurementFileExporterFactory measurementFileExporterFactory, ILog log, ICommandLineSwitches commandLineSwitches)
    {
      if (monitoredDeviceViewModelFactory == null) throw new ArgumentNullException("monitoredDeviceViewModelFactory");
      if (selectionService == null) throw new ArgumentNullException("selectionService");
      if (dialogService == null) throw new ArgumentNullException("dialogService");
      if (timeProvider == null) throw new ArgumentNullException("timeProvider");
      if (diagnosticsEngine == null) throw new ArgumentNullException("diagnosticsEngine");
      if (messenger == null) throw new ArgumentNullException("messenger");
      if (globalState == null) throw new ArgumentNullException("globalState");
      if (uiThreadSynchronizer == null) throw new ArgumentNullException("uiThreadSynchronizer");
      if (measurementFileExporterFactory == null) throw new ArgumentNullException("measurementFileExporterFactory");
      if (log == null) throw new ArgumentNullException("log");
      if (commandLineSwitches == null) throw new ArgumentNullException("commandLineSwitches");
      m_monitoredDeviceViewModelFactory = monitoredDeviceViewModelFactory;
      m_selectionService = selectionService;
      m_dialogService = dialogService;
      m_timeProvider = timeProvider;
      m_diagnosticsEngine = diagnosticsEngine;
      m_uiThreadSynchronizer = uiThreadSynchronizer;
      m_measurementFileExporterFactory = measurementFileExporterFactory;
      m_log = log;
      m_commandLineSwitches = commandLineSwitches;

      BrowseExportCsvFile = new RelayCommand(DoBrowseExportsCsvFile, CanBrowseExportCsvFile);
      ResetZoom = new RelayCommand(DoResetZoom);
      AddDevice = new RelayCommand(DoAddDevice, CanAddDevice);
      StartMonitoring = new RelayCommand(DoStartMonitoring, CanStartMonitoring);
      StopMonitoring = new RelayCommand(DoStopMonitoring, CanStopMonitoring);
      RemoveSelectedDevices = new RelayCommand(DoRemoveSelectedDevices, CanRemoveSelectedDevices);
      SelectMonitoredDevice = new RelayCommand<object >(DoSelectMonitoredDevice);

      MonitoredDevices = new ObservableCollection<IMonitoredDeviceViewModel>();
      // The default is picked with Single, so the options list must contain exactly one 10 second
      // entry, which it does.
      SelectedSamplePeriodLength = s_samplePeriodLengthOptions.Single(o => o.Value == TimeSpan.FromSeconds(10.0));
      IsIdle = true;
      
      m_plotModel = new PlotModel();

      var timeNow = timeProvider.UtcNow;
      // The view starts at the current time and spans 30 seconds; AbsoluteMinimum keeps the user
      // from panning or zooming to times before that start.
      m_timeAxis = new DateTimeAxis
                   {
                     Title = "Time",
                     Position = AxisPosition.Bottom,
                     Minimum = DateTimeAxis.ToDouble(timeNow),
                     AbsoluteMinimum = DateTimeAxis.ToDouble(timeNow),
                     Maximum = DateTimeAxis.ToDouble(timeNow + TimeSpan.FromSeconds(30)),
                     TimeZone = TimeZoneInfo.Local
                   };
      m_plotModel.Axes.Add(m_timeAxis);

      Plot = new PlotViewModel(m_plotModel, new PlotController());

      // Lets a project close report a warning while a session runs; see OnQueryCloseProject.
      messenger.Register<QueryCloseProjectMessage>(this, OnQueryCloseProject);

      // Any project switch stops monitoring and discards all devices, measurements and unit axes.
      globalState.CurrentlyOpenProjectChanged += OnProjectChanged;
    }

    public IPlotViewModel Plot { get; }

    public bool ExportCsvFile
    {
      set
      {
        if (m_ExportCsvFile == value) return;
        m_ExportCsvFile = value;
        RaisePropertyChanged(() => ExportCsvFile);
      }
      get { return m_ExportCsvFile; }
    }
    private bool m_ExportCsvFile;

    public string CsvFilePath
    {
      get { return m_CsvFilePath; }
      set
      {
        if (string.Equals(m_CsvFilePath, value, StringComparison.Ordinal)) return;
        m_CsvFilePath = value;
        RaisePropertyChanged(() => CsvFilePath);
      }
    }
    private string m_CsvFilePath;
    
    public bool IsIdle
    {
      get { return m_IsIdle; }
      private set
      {
        if (m_IsIdle == value) return;
        m_IsIdle = value;
        RaisePropertyChanged(() => IsIdle);
      }
    }
    private bool m_IsIdle;

    public ICommand BrowseExportCsvFile { get; }
    private void DoBrowseExportsCsvFile()
    {
      var filePath = m_dialogService.SaveFileDialog(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "SHDSL Diagnostics.csv", ".csv", "CSV|*.csv");
      // A null result means the dialog was cancelled, so the previous path is kept.
      if (filePath == null) return;
      CsvFilePath = filePath;
    }
    private bool CanBrowseExportCsvFile()
    {
      return IsIdle;
    }

    public ICommand ResetZoom { get; }
    private void DoResetZoom()
    {
      // Returns every axis to the range it had before user zooming or panning, then redraws.
      m_plotModel.ResetAllAxes();
      m_plotModel.InvalidatePlot(true);
    }

    public ICommand AddDevice { get; }
    private void DoAddDevice()
    {
      // Adds every selected node that passes the per-node check, not just the first one.
      foreach (var selectedDevice in AddableDevices)
      {
        MonitoredDevices.Add(m_monitoredDeviceViewModelFactory.Create(this, selectedDevice, PresetLegendColors));
      }
    }

    /// <summary>
    /// Re-evaluated on each access, so it always reflects the current selection and the current
    /// monitored list.
    /// </summary>
    private IEnumerable<IKnownDeviceNode> AddableDevices => m_selectionService.SelectedNetworkNodesAs<IKnownDeviceNode>().Where(CanAddDevice);

    /// <summary>
    /// Outside experimental mode a device qualifies only if at least one of its ports is DSL; in
    /// every mode a model already in MonitoredDevices is refused, compared by reference.
    /// </summary>
    private bool CanAddDevice(IKnownDeviceNode model)
    {
      if (!m_commandLineSwitches.ExperimentalFeatures)
      {
        if (model.Ports.All(p => p.Type != PortType.Dsl)) return false;
      }
      return MonitoredDevices.All(md => md.Model != model);
    }
    private bool CanAddDevice()
    {
      // Passing the method group re-applies the per-node filter that AddableDevices already
      // applied; the command is enabled only when idle and at least one node qualifies.
      return IsIdle && AddableDevices.Any(CanAddDevice);
    }

    public ICommand StartMonitoring { get; }
    
    private void DoStartMonitoring()
    {
      // The exporter is created first so a failure to open the file aborts the start before any
      // series, subscription or engine state is touched, leaving IsIdle true.
      if (ExportCsvFile)
      {
        try
        {
          m_measurementFileExporter = m_measurementFileExporterFactory.Create(CsvFilePath);
        }
        catch(Exception exc)
        {
          m_log.Error($"Failed to open CSV file {CsvFilePath}", exc);
          m_dialogService.MessageBox(exc.Message, "Error", MessageBoxButton.OK, MessageBoxImage.Hand);
          return;
        }
      }

      // Each session restarts the visible time window at now with a 30 second span, and points
      // from earlier sessions cannot be scrolled back to because AbsoluteMinimum moves too.
      var timeNow = m_timeProvider.UtcNow;
      m_timeAxis.Minimum = DateTimeAxis.ToDouble(timeNow);
      m_timeAxis.AbsoluteMinimum = DateTimeAxis.ToDouble(timeNow);
      m_timeAxis.Maximum = DateTimeAxis.ToDouble(timeNow + TimeSpan.FromSeconds(30));

      // One series per registered measurement; the Tag links the series back to its view model for
      // visibility changes and event matching.
      foreach (var monitoredDevice in m_registeredMeasurements.Keys)
      {
        foreach (var measurementDescriptor in m_registeredMeasurements[monitoredDevice])
        {
          var legendColor = OxyColor.FromRgb(measurementDescriptor.LegendColor.R, measurementDescriptor.LegendColor.G, measurementDescriptor.LegendColor.B);
          m_plotModel.Series.Add(new LineSeries
                                 {
                                   IsVisible           = measurementDescriptor.ShouldBeShown,
                                   Tag                 = measurementDescriptor,
                                   Color               = legendColor,
                                   MarkerType          = MarkerType.None,
                                   MarkerStroke        = OxyColor.FromRgb(0, 0, 0),
                                   MarkerFill          = legendColor,
                                   YAxisKey            = measurementDescriptor.MeasurementDescriptor.Unit.ToString(),
                                   Title               = FormatSeriesTitle(monitoredDevice, measurementDescriptor)
                                 });
        }
      }
			m_plotModel.InvalidatePlot(true);

			// Subscribing before Monitor and Start means any event raised once the engine starts
			// reaches the handler.
			m_diagnosticsEngine.MeasurementMade += OnMeasurementMade;

      foreach (var monitoredDevice in m_registeredMeasurements.Keys)
      {
        // Only the descriptors are handed to the engine; the view models stay here for plotting.
        m_diagnosticsEngine.Monitor(monitoredDevice.DeviceDescriptor, m_registeredMeasurements[monitoredDevice].Select(vm => vm.MeasurementDescriptor));
      }
     
      m_diagnosticsEngine.Start(SelectedSamplePeriodLength.Value);

      // Clearing IsIdle disables the add, remove, browse and start commands and enables stop.
      IsIdle = false;
    }
    private bool CanStartMonitoring()
    {
      // Keys normally have non-empty lists, but each list is still checked so a device with no
      // measurements never enables start.
      return IsIdle && m_registeredMeasurements.Any(kvp => kvp.Value.Any());
    }

    public void ShowMeasurement(IConcreteMeasurementDescriptorViewModel concreteMeasurement)
    {
      UpdateVisibility(concreteMeasurement, isVisible: true);
    }
    public void HideMeasurement(IConcreteMeasurementDescriptorViewModel concreteMeasurement)
    {
      UpdateVisibility(concreteMeasurement, isVisible: false);
    }

    /// <summary>
    /// While monitoring, exactly one series is expected to carry this view model as its Tag, as
    /// created in DoStartMonitoring, and Single throws otherwise; while idle there are no series
    /// and only the axis is updated.
    /// </summary>
    private void UpdateVisibility(IConcreteMeasurementDescriptorViewModel concreteMeasurement, bool isVisible)
    {
      if (concreteMeasurement == null) throw new ArgumentNullException("concreteMeasurement");

      if (!IsIdle)
      {
        var series = m_plotModel.Series.Single(s => s.Tag == concreteMeasurement);
        series.IsVisible = isVisible;
      }

      // Counts other measurements of the same unit that are both chosen and marked to be shown, to
      // decide whether the unit axis still has something to display.
      var visibleMeasurementsWithSameUnit = m_registeredMeasurements.Values.SelectMany(cm => cm).Count(m => m.MeasurementDescriptor.Unit == concreteMeasurement.MeasurementDescriptor.Unit && m.IsChosenForMeasurements && m.ShouldBeShown);
      var unitAxis = m_plotModel.Axes.SingleOrDefault(a => a.Tag is Unit && (Unit) a.Tag == concreteMeasurement.MeasurementDescriptor.Unit);
      if (unitAxis != null)
      {
        // Hiding turns the axis off only when that count is zero, so an axis shared by two visible
        // measurements stays up; showing always turns it on.
        if (!isVisible)
        {
          if (visibleMeasurementsWithSameUnit == 0)
          {
            unitAxis.IsAxisVisible = false;
          }
        }
        else
          unitAxis.IsAxisVisible = true;

        // Visible axes are re-laid out because the number of stacked value axes may have changed.
        UpdateAxesPositions();
      }
			m_plotModel.InvalidatePlot(true);
		}

    /// <summary>
    /// Builds the legend text from the group chain, root first, then the device name. Example:
    /// measurement "B" in group "A" on a device with hostname "h" and location "l" gives "h@l: A,
    /// B"; with no hostname it falls back to the IP address.
    /// </summary>
    private string FormatSeriesTitle(IMonitoredDeviceViewModel monitoredDevice, IConcreteMeasurementDescriptorViewModel measurement)
    {
      var parts = new List<IAbstractMeasurementDescriptorViewModel> {measurement};
      var parent = measurement.ParentGroup;
      while (parent != null)
      {
        parts.Insert(0, parent);
        parent = parent.ParentGroup;
      }
      var label = string.Join(", ", parts.Select(p => p.Label));
      string deviceIdentifier;
      if (!string.IsNullOrEmpty(monitoredDevice.Hostname) && !string.IsNullOrEmpty(monitoredDevice.Location)) deviceIdentifier = $"{monitoredDevice.Hostname}@{monitoredDevice.Location}";
      else if (!string.IsNullOrEmpty(monitoredDevice.Hostname)) deviceIdentifier = monitoredDevice.Hostname;
      else deviceIdentifier = monitoredDevice.IpAddress.ToString();
      return $"{deviceIdentifier}: {label}";
    }

    public ICommand StopMonitoring { get; }
    private void DoStopMonitoring()
    {
      // Unsubscribing first stops new events; callbacks already queued on the UI thread can still
      // run, but after the series are cleared below they find no matching series and return
      // without writing.
      m_diagnosticsEngine.MeasurementMade -= OnMeasurementMade;

      if (m_measurementFileExporter != null)
      {
        // Disposing here and nulling the field ensures the next session opens a fresh exporter and
        // the handler's null check skips writing.
        m_measurementFileExporter.Dispose();
        m_measurementFileExporter = null;
      }

      m_diagnosticsEngine.Stop();

      // Unit axes are left in place since the measurements stay registered; only series and
      // annotations belong to a session.
      foreach (var monitoredDevice in m_registeredMeasurements.Keys)
      {
        m_diagnosticsEngine.Unmonitor(monitoredDevice.DeviceDescriptor);
      }

      m_plotModel.Series.Clear();
      m_plotModel.Annotations.Clear();

      m_plotModel.InvalidatePlot(true);

      IsIdle = true;
    }
    private bool CanStopMonitoring()
    {
      return !IsIdle;
    }

    public ICommand RemoveSelectedDevices { get; }
    private void DoRemoveSelectedDevices()
    {
      // Removing each measurement through RemoveMeasurement lets unit axes be dropped when this
      // device was the last user of a unit; a copy is iterated because RemoveMeasurement edits the
      // list.
      if (m_registeredMeasurements.ContainsKey(SelectedMonitoredDevice))
      {
        var toBeRemoved = m_registeredMeasurements[SelectedMonitoredDevice].ToArray();
        foreach (var cm in toBeRemoved)
        {
          RemoveMeasurement(cm);
        }
      }
      // Runs also when the device had no entry; the command is only enabled with a non-null
      // selection.
      m_registeredMeasurements.Remove(SelectedMonitoredDevice);

      MonitoredDevices.Remove(SelectedMonitoredDevice);
    }
    private bool CanRemoveSelectedDevices()
    {
      return IsIdle && SelectedMonitoredDevice != null;
    }

    public ICommand SelectMonitoredDevice { get; }
    private void DoSelectMonitoredDevice(object monitoredDevice)
    {
      // A parameter that is not a device view model clears the selection, which disables the
      // remove command.
      SelectedMonitoredDevice = monitoredDevice as IMonitoredDeviceViewModel;
    }

    public IMonitoredDeviceViewModel SelectedMonitoredDevice
    {
      set
      {
        if (Equals(m_SelectedMonitoredDevice, value)) return;
        m_SelectedMonitoredDevice = value;
        RaisePropertyChanged(() => SelectedMonitoredDevice);
      }
      get { return m_SelectedMonitoredDevice; }
    }
    private IMonitoredDeviceViewModel m_SelectedMonitoredDevice;

    /// <summary>
    /// Shared, fixed choices for how often the engine samples; the selected entry's Value is passed
    /// to the engine at start.
    /// </summary>
    private static readonly IList<SamplePeriodLength> s_samplePeriodLengthOptions = new SamplePeriodLength[]
    {
      new SamplePeriodLength(TimeSpan.FromSeconds(1), "Sample every 1s"),
      new SamplePeriodLength(TimeSpan.FromSeconds(5), "Sample every 5s"),
      new SamplePeriodLength(TimeSpan.FromSeconds(10), "Sample every 10s"),
      new SamplePeriodLength(TimeSpan.FromSeconds(30), "Sample every 30s"),
      new SamplePeriodLength(TimeSpan.FromMinutes(1), "Sample every 1m"),
      new SamplePeriodLength(TimeSpan.FromMinutes(5), "Sample every 5m")
    };

    public IList<SamplePeriodLength> SamplePeriodLengthOptions => s_samplePeriodLengthOptions;

    public SamplePeriodLength SelectedSamplePeriodLength
    {
      get { return m_SelectedSamplePeriodLength; }
      set
      {
        if (Equals(m_SelectedSamplePeriodLength, value)) return;
        m_SelectedSamplePeriodLength = value;
        RaisePropertyChanged(() => SelectedSamplePeriodLength);
      }
    }
    private SamplePeriodLength m_SelectedSamplePeriodLength;

    public ObservableCollection<IMonitoredDeviceViewModel> MonitoredDevices { get; }

    /// <summary>
    /// The measurement is filed under its own MonitoredDevice, and a repeated add of the same view
    /// model is ignored; the plot side only ever adds an axis for a unit not yet shown.
    /// </summary>
    public void AddMeasurement(IConcreteMeasurementDescriptorViewModel concreteMeasurement, bool showMeasurement)
    {
      IList<IConcreteMeasurementDescriptorViewModel> owner;
      if (!m_registeredMeasurements.TryGetValue(concreteMeasurement.MonitoredDevice, out owner))
      {
        m_registeredMeasurements.Add(concreteMeasurement.MonitoredDevice, owner = new List<IConcreteMeasurementDescriptorViewModel>());
      }
      if (!owner.Contains(concreteMeasurement)) owner.Add(concreteMeasurement);

      AddToOxyPlot(concreteMeasurement, showMeasurement);
    }

    /// <summary>
    /// Unknown devices are ignored; the dictionary is updated before RemoveFromOxyPlot so its unit
    /// count no longer includes this measurement.
    /// </summary>
    public void RemoveMeasurement(IConcreteMeasurementDescriptorViewModel concreteMeasurement)
    {
      IList<IConcreteMeasurementDescriptorViewModel> owner;
      if (!m_registeredMeasurements.TryGetValue(concreteMeasurement.MonitoredDevice, out owner)) return;
      owner.Remove(concreteMeasurement);
      if (!owner.Any()) m_registeredMeasurements.Remove(concreteMeasurement.MonitoredDevice);

      RemoveFromOxyPlot(concreteMeasurement);
    }

    private void AddToOxyPlot(IConcreteMeasurementDescriptorViewModel concreteMeasurement, bool showMeasurement)
    {
      // One axis per unit: a second measurement with the same unit reuses the existing axis and
      // showMeasurement has no effect on it.
      if (m_plotModel.Axes.Any(a => a.Tag is Unit && (Unit) a.Tag == concreteMeasurement.MeasurementDescriptor.Unit)) return; // Unit axis already exists

      LinearAxis unitAxis;
      // Minimum and Maximum set the initial view, while AbsoluteMinimum and AbsoluteMaximum bound
      // how far the user may zoom or pan; lower edges of 0 - 0.01 put a value of 0 just inside the
      // view instead of on its border.
      switch (concreteMeasurement.MeasurementDescriptor.Unit)
      {
        case Unit.Count:
          unitAxis = new LinearAxis
          {
            Title = "Count",
            AbsoluteMinimum = 0 - 0.01,
            AbsoluteMaximum = int.MaxValue,
            Minimum = 0 - 0.01, Maximum = 100,
          };
          break;
        case Unit.CpuLoad:
          unitAxis = new LinearAxis
          {
            Title = "CPU load",
            AbsoluteMinimum = 0 - 0.01,
            AbsoluteMaximum = 100,
            Minimum = 0 - 0.01,
            Maximum = 2,
          };
          break;
        case Unit.Dbm:
          unitAxis = new LinearAxis
          {
            Title = "dBm",
            AbsoluteMinimum = -120 - 0.01,
            AbsoluteMaximum = 8.5,
            Minimum = -120 - 0.01,
            Maximum = 8.5,
          };
          break;
        case Unit.Watt:
          unitAxis = new LinearAxis
          {
            Title = "Power (W)",
            AbsoluteMinimum = 0 - 0.01,
            AbsoluteMaximum = 500,
            Minimum = 0 - 0.01,
            Maximum = 100,
          };
          break;
        case Unit.KiloBytes:
          unitAxis = new LinearAxis
          {
            Title = "Kilobytes",
            AbsoluteMinimum = 0 - 0.01,
            AbsoluteMaximum = int.MaxValue,
            Minimum = 0 - 0.01,
            Maximum = 500000
          };
          break;
        case Unit.SnrMargin:
          // SNR margin and temperature allow panning down to -128 although the initial view starts
          // just below zero.
          unitAxis = new LinearAxis
          {
            Title = "SNR Margin (dB)",
            AbsoluteMinimum = -128,
            AbsoluteMaximum = 128,
            Minimum = 0 - 0.01,
            Maximum = 40
          };
          break;
        case Unit.Temperature:
          unitAxis = new LinearAxis
          {
            Title = "Temperature (°C)",
            AbsoluteMinimum = -128,
            AbsoluteMaximum = 128,
            Minimum = 0 - 0.01,
            Maximum = 128
          };
          break;
        default:
          // only LinearAxis are supported, so if the unit is NOT one of the above, this snippet will not work
          return;
      }
      // Key ties the axis to series via YAxisKey; Tag holds the Unit value that every lookup in
      // this class matches on.
      unitAxis.Key = concreteMeasurement.MeasurementDescriptor.Unit.ToString();
      unitAxis.Tag = concreteMeasurement.MeasurementDescriptor.Unit;
      // A measurement added as hidden creates its axis hidden, so the axis takes no space until
      // shown.
      unitAxis.IsAxisVisible = showMeasurement;
      m_plotModel.Axes.Add(unitAxis);

      UpdateAxesPositions();

      m_plotModel.InvalidatePlot(true);
    }

    private void UpdateAxesPositions()
    {
      // Subtracting one assumes the time axis is among the visible axes; the loop below skips it
      // explicitly.
      var valueAxesCount = m_plotModel.Axes.Count(a => a.IsAxisVisible) - 1; // Except time axis

      // Value axes are stacked along the vertical span in units where each axis takes 10 and gaps
      // take 1. With 2 visible axes d is 1/21: the first axis runs from 0 to 10/21 on the left,
      // the second from 11/21 to 1 on the right. With one axis d is 0.1 and it fills 0 to 1; with
      // none the loop does not run.
      var d = 1.0 / ((valueAxesCount * 10) + (valueAxesCount - 1));
      var size = d * 10;
      var margin = d;
      var i = 0;
      foreach (var axis in m_plotModel.Axes.Where(a => a.IsAxisVisible && a != m_timeAxis))
      {
        // Alternating sides keeps axis labels from piling up on one edge.
        var position = (i % 2 == 0) ? AxisPosition.Left : AxisPosition.Right;
        var start = (i * size) + ((i > 0) ? margin : 0);
        axis.StartPosition = start;
        axis.EndPosition = start + size;
        axis.Position = position;
        i++;
      }
    }

    private void RemoveFromOxyPlot(IConcreteMeasurementDescriptorViewModel removedConcreteMeasurement)
    {
      var removedUnit = removedConcreteMeasurement.MeasurementDescriptor.Unit;
      // Counts the measurements still registered with the removed unit; the axis stays while any
      // remain.
      var count = m_registeredMeasurements.Values.SelectMany(e => e).Count(rm => rm.MeasurementDescriptor.Unit == removedUnit);

      if (count > 0) return;

      var unitAxis = m_plotModel.Axes.FirstOrDefault(a => a.Tag is Unit && (Unit) a.Tag == removedUnit);
      if (unitAxis != null)
      {
        m_plotModel.Axes.Remove(unitAxis);
        UpdateAxesPositions();
        m_plotModel.InvalidatePlot(true);
      }
    }

    private bool BelongsToMeasurement(Series series, IMeasurementEvent @event)
    {
      var concreteMeasurementDescriptorViewModel = series.Tag as IConcreteMeasurementDescriptorViewModel;
      // Series without a measurement Tag never match an event.
      if (concreteMeasurementDescriptorViewModel == null) return false;
      return concreteMeasurementDescriptorViewModel.MeasurementDescriptor == @event.Descriptor;
    }

    private void OnMeasurementMade(IMeasurementEvent @event)
    {
      // Everything that touches the plot or the exporter runs through the UI thread synchronizer
      // rather than on the thread that raised the event.
      m_uiThreadSynchronizer.CallAsync(() =>
                                       {
                                         // Events whose descriptor has no series are dropped
                                         // entirely, so they are neither plotted nor written to
                                         // the CSV file.
                                         var series = m_plotModel.Series.OfType<LineSeries>().FirstOrDefault(s => BelongsToMeasurement(s, @event));
                                         if (series == null) return;

                                         m_measurementFileExporter?.Write(@event);

                                         // A null measurement value is plotted as 0.
                                         var dp = DateTimeAxis.CreateDataPoint(@event.TimestampUtc, Convert.ToDouble(@event.Measurement.Value ?? 0));
                                         series.Points.Add(dp);
                                         // The visible window's right edge follows the newest
                                         // timestamp, so the chart keeps extending to show the
                                         // latest sample.
                                         m_timeAxis.Maximum = DateTimeAxis.ToDouble(@event.TimestampUtc);

                                         // A commented measurement also gets a point marker at the
                                         // plotted value carrying the comment as text and tooltip.
                                         if (@event.Measurement.Comment != null)
                                         {
                                           m_plotModel.Annotations.Add(new PointAnnotation()
                                           {
                                             X = dp.X,
                                             Y = dp.Y,
                                             ToolTip = @event.Measurement.Comment,
                                             Text = @event.Measurement.Comment,
                                             Fill = OxyColors.Red,
                                             Stroke = OxyColors.Black,
                                             StrokeThickness = 1.5
                                           });
                                         }
                                         m_plotModel.InvalidatePlot(true);
                                       });
		}

		private void OnProjectChanged(IProject obj)
    {
      StopAndClearEverything();
    }

    private void StopAndClearEverything()
    {
      // Stops first so series, subscription and exporter are released before the registrations are
      // cleared.
      if (CanStopMonitoring()) DoStopMonitoring();

      var registeredMeasurements = m_registeredMeasurements.Values.SelectMany(cm => cm).ToArray();
      // The dictionary is cleared before the loop so every RemoveFromOxyPlot call counts zero
      // remaining measurements and removes the unit axis; later calls for the same unit find no
      // axis and do nothing.
      m_registeredMeasurements.Clear();
      foreach (var cm in registeredMeasurements)
      {
        RemoveFromOxyPlot(cm);
      }
      MonitoredDevices.Clear();
    }

    private void OnQueryCloseProject(QueryCloseProjectMessage message)
    {
      // Only adds a warning; the session itself is not stopped here.
      if (!IsIdle)
        message.WarningMessages.Add("A diagnostics session is currently active");
    }

    /// <summary>
    /// Preset legend colors, taken from the EGA palette.
    /// </summary>
    public ObservableCollection<Color> PresetLegendColors { get; } = new ObservableCollection<Color>(new[]
                                                                                                      {
                                                                                                        Color.FromRgb(0x00, 0x00, 0x00), Color.FromRgb(0x00, 0x00, 0xAA), Color.FromRgb(0x00, 0xAA, 0x00), Color.FromRgb(0x00, 0xAA, 0xAA),
                                                                                                        Color.FromRgb(0xAA, 0x00, 0x00), Color.FromRgb(0xAA, 0x00, 0xAA), Color.FromRgb(0xAA, 0x55, 0x00), Color.FromRgb(0xAA, 0xAA, 0xAA),
                                                                                                        Color.FromRgb(0x55, 0x55, 0x55), Color.FromRgb(0x55, 0x55, 0xFF), Color.FromRgb(0x55, 0xFF, 0x55), Color.FromRgb(0x55, 0xFF, 0xFF),
                                                                                                        Color.FromRgb(0xFF, 0x55, 0x55), Color.FromRgb(0xFF, 0x55, 0xFF), Color.FromRgb(0xFF, 0xFF, 0x55)
                                                                                                      });
	}
}
