/*
 * Estimates how far a data rate reaches over copper pairs by plotting one line per chosen cable
 * diameter and noise environment. DataSetDatabase evaluates a fitted polynomial for the pair every
 * 10 m, converts the result to Mb/s, and returns points in km. The dialog builds a series from
 * those points and wraps it in a legend. The Legends collection is the single source of truth: its
 * CollectionChanged handler adds and removes plot series and rescales the distance axis. After
 * each add the next unused palette colour is preselected. Choices are compared by reference, so
 * selections must come from the Available lists.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using System.Windows.Media;
using GalaSoft.MvvmLight.CommandWpf;
using OxyPlot;
using OxyPlot.Axes;
using OxyPlot.Series;

namespace DorroZa.Gui.ViewModels.Dialogs.ShdslReachCalc
{
    public class DialogViewModel : DialogViewModelBase, IDialogViewModel
    {
        /// <summary>
        /// Removing a legend here also removes its series from the plot, through
        /// OnLegendsCollectionChanged.
        /// </summary>
        public ObservableCollection<ILegend> Legends { get; } = new ObservableCollection<ILegend>();

        public DialogViewModel(IDataSetDatabase datasetDatabase, ILegendFactory legendFactory)
        {
            if (datasetDatabase == null) throw new ArgumentNullException("datasetDatabase");
            if (legendFactory == null) throw new ArgumentNullException("legendFactory");

            m_datasetDatabase = datasetDatabase;
            m_legendFactory = legendFactory;

            // The plot's own legend is hidden, but each series title still appears in the tracker
            // text.
            m_plotModel = new PlotModel
            {
                IsLegendVisible = false,
            };
            // Setting both the view range and the absolute limits to 0–17 keeps zooming and
            // panning inside that band.
            m_plotModel.Axes.Add(new LinearAxis
            {
                Title = "Theoretical max data rate (Mb/s)",
                Position = AxisPosition.Left,
                AbsoluteMinimum = 0,
                Minimum = 0,
                Maximum = 17,
                AbsoluteMaximum = 17,
                MajorGridlineStyle = LineStyle.Solid,
                MinorGridlineStyle = LineStyle.Dash,
            });
            // The axis reference is kept so the collection handler can move its Maximum to fit the
            // longest plotted series.
            m_plotModel.Axes.Add(m_xAxis = new LinearAxis
            {
                Title = "Distance (km)",
                Position = AxisPosition.Bottom,
                AbsoluteMinimum = 0,
                Minimum = 0,
                Maximum = 70,
                AbsoluteMaximum = 70,
                MajorGridlineStyle = LineStyle.Solid,
                MinorGridlineStyle = LineStyle.Dash,
            });

            m_plotViewModel = new PlotViewModel(m_plotModel, new PlotController());
            // A left double-click (click count 2) restores the default axis ranges. Marking the
            // event handled keeps it from reaching other bindings.
            m_plotViewModel.Controller.BindMouseDown(OxyMouseButton.Left, OxyModifierKeys.None, 2, new DelegatePlotCommand<OxyMouseDownEventArgs>(
                delegate(IPlotView view, IController ctrl, OxyMouseDownEventArgs args)
                {
                    m_plotModel.ResetAllAxes();
                    m_plotModel.InvalidatePlot(true);
                    args.Handled = true;
                }
            ));
            // A single left press shows the tracker, which can interpolate between points because
            // every series sets CanTrackerInterpolatePoints.
            m_plotViewModel.Controller.BindMouseDown(OxyMouseButton.Left, PlotCommands.Track);

            // DataSetDatabase must hold exactly one polynomial for each code here combined with
            // each environment; otherwise adding that series throws.
            AvailableCableDiameters = new ObservableCollection<ICableDiameter>(
                new ICableDiameter []
                {
                    new CableDiameter("ETSI PE 0.35 mm", CableDiameterCode.Pe035),
                    new CableDiameter("ETSI PE 0.40 mm", CableDiameterCode.Pe040),
                    new CableDiameter("ETSI PE 0.50 mm", CableDiameterCode.Pe050),
                    new CableDiameter("ETSI PE 0.60 mm", CableDiameterCode.Pe060),
                    new CableDiameter("ETSI PE 0.80 mm", CableDiameterCode.Pe080),
                    new CableDiameter("Siemens PE 1.40 mm", CableDiameterCode.Pe140),
                }
            );
            // The first cable and the third environment, Medium noise, start out selected.
            SelectedCableDiameter = AvailableCableDiameters[0];

            AvailableEnvironments = new IEnvironment[]
            {
                new Environment("No noise", EnvironmentCode.NoNoise),
                new Environment("Light noise", EnvironmentCode.LightNoise),
                new Environment("Medium noise", EnvironmentCode.MediumNoise),
            };
            SelectedEnvironment = AvailableEnvironments[2];

            AddSeries = new RelayCommand(DoAddSeries, CanAddSeries);
            RemoveSeries = new RelayCommand(DoRemoveSeries, CanRemoveSeries);

            SelectedColor = s_palette[0];

            // This is subscribed last; Legends is empty until a command runs, so no earlier change
            // is missed.
            Legends.CollectionChanged += OnLegendsCollectionChanged;
        }

        public IPlotViewModel Plot
        {
            get { return m_plotViewModel; }
        }

        public IList<IEnvironment> AvailableEnvironments { get; }

        public IEnvironment SelectedEnvironment
        {
            get { return m_selectedEnvironment; }
            set
            {
                // CableDiameter and Environment do not override Equals, so this is reference
                // equality, which is also what CanAddSeries relies on.
                if (Equals(m_selectedEnvironment, value)) return;
                m_selectedEnvironment = value;
                RaisePropertyChanged();
            }
        }

        public IList<ICableDiameter> AvailableCableDiameters { get; }

        public ICableDiameter SelectedCableDiameter
        {
            get { return m_selectedCableDiameter; }
            set
            {
                if (Equals(m_selectedCableDiameter, value)) return;
                m_selectedCableDiameter = value;
                RaisePropertyChanged();
            }
        }

        public IList<Color> AvailableColors
        {
            get { return s_palette; }
        }

        public Color SelectedColor
        {
            get { return m_selectedColor; }
            set
            {
                // WPF Color is a struct; the default comparer compares the channel values.
                if (EqualityComparer<Color>.Default.Equals(m_selectedColor, value)) return;
                m_selectedColor = value;
                RaisePropertyChanged();
            }
        }

        public ICommand AddSeries { get; }

        public ICommand RemoveSeries { get; }

        /// <summary>
        /// Builds one plot line for a cable and environment pair. In the tracker format, {0} is the
        /// series title, {2} the X value in km and {4} the Y value in Mb/s.
        /// </summary>
        private LineSeries GetDataSeries(Color color, ICableDiameter cableDiameter, IEnvironment environment)
        {
            var series = new LineSeries
            {
                Color = OxyColor.FromRgb(color.R, color.G, color.B),
                Title = string.Format("{0}, {1}", cableDiameter.Label, environment.Label),
                TrackerFormatString = "{0}\r\nDistance: {2:0.00} km\r\nData rate: {4:0.00} Mb/s",
                CanTrackerInterpolatePoints = true,
            };
            // AddRange enumerates the lazy GetDataPoints sequence to the end here, so the whole
            // curve is computed when the series is added.
            series.Points.AddRange(m_datasetDatabase.GetDataPoints(cableDiameter.Code, environment.Code));
            return series;
        }

        /// <summary>
        /// Legends.Add triggers the collection handler synchronously, so the new series is already
        /// on the plot when the next colour is chosen and its colour counts as used.
        /// </summary>
        private void DoAddSeries()
        {
            Legends.Add(m_legendFactory.Create(SelectedCableDiameter, SelectedEnvironment, GetDataSeries(SelectedColor, SelectedCableDiameter, SelectedEnvironment)));
            SelectNextAvailableColor();
        }

        /// <summary>
        /// Collects the RGB colours already on the plot and selects the first palette entry not
        /// among them. With black and (0,0,170) in use, (0,170,0) is chosen.
        /// </summary>
        private void SelectNextAvailableColor()
        {
            // OxyColor is converted back to a WPF Color so it can match the palette entries, which
            // are opaque FromRgb values.
            var existingColors = new HashSet<Color>(m_plotModel.Series.Cast<LineSeries>().Select(
                ls => Color.FromRgb(ls.Color.R, ls.Color.G, ls.Color.B)));
            Color? availableColor = null;
            foreach (var potentialAvailableColor in s_palette)
            {
                if (existingColors.Contains(potentialAvailableColor)) continue;
                availableColor = potentialAvailableColor;
                break;
            }
            // When all 15 palette colours are taken, selection wraps to the first one and colours
            // start repeating.
            if (availableColor == null) availableColor = s_palette[0];
            SelectedColor = availableColor.Value;
        }

        /// <summary>
        /// Blocks a second line for the same cable and environment pair. Nothing in this class
        /// raises CanExecuteChanged, so the command relies on external requerying.
        /// </summary>
        private bool CanAddSeries()
        {
            var isTheSameSeriesAlreadyOnThePlot = Legends.Any(l =>
                Equals(l.Environment, SelectedEnvironment) &&
                Equals(l.CableDiameter, SelectedCableDiameter));
            return !isTheSameSeriesAlreadyOnThePlot;
        }

        /// <summary>
        /// Removes every legend the user has marked, which also removes their plot series through
        /// the handler.
        /// </summary>
        private void DoRemoveSeries()
        {
            // The snapshot is needed because removing items from Legends while enumerating a lazy
            // Where over it would throw.
            var selectedLegends = Legends.Where(l => l.IsSelected).ToArray();
            foreach (var selectedLegend in selectedLegends)
            {
                Legends.Remove(selectedLegend);
            }
        }

        private bool CanRemoveSeries()
        {
            return Legends.Any(l => l.IsSelected);
        }

        /// <summary>
        /// Keeps the plot series in step with Legends. Removed legends lose their series first,
        /// then added ones gain theirs. Only adds change the X range.
        /// </summary>
        private void OnLegendsCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null && e.OldItems.Count > 0)
            {
                foreach (var legend in e.OldItems.OfType<ILegend>())
                {
                    m_plotModel.Series.Remove(legend.Series);
                }
            }
            if (e.NewItems != null && e.NewItems.Count > 0)
            {
                foreach (var legend in e.NewItems.OfType<ILegend>())
                {
                    m_plotModel.Series.Add(legend.Series);
                }

                // Uses the last point of each series, the one farthest from the origin, since
                // points are produced in increasing distance. If the farthest last point is at
                // 6.86 km, the maximum becomes 7.546 km.
                var maxX = m_plotModel.Series.OfType<LineSeries>().Max(
                    lineSeries => lineSeries.Points[lineSeries.Points.Count - 1].X);
                m_xAxis.Maximum = maxX * 1.1;
                // ResetAllAxes makes the view adopt the new Maximum and drops any zoom or pan the
                // user had applied.
                m_plotModel.ResetAllAxes();
            }
            // Runs for both adds and removes so the plot is redrawn with its data updated.
            m_plotModel.InvalidatePlot(true);
        }

        private readonly PlotModel m_plotModel;
        private readonly PlotViewModel m_plotViewModel;
        private readonly LinearAxis m_xAxis;
        private readonly IDataSetDatabase m_datasetDatabase;
        private readonly ILegendFactory m_legendFactory;

        private IEnvironment m_selectedEnvironment;

        private ICableDiameter m_selectedCableDiameter;
        /// <summary>
        /// Fifteen fixed opaque colours, offered to the user and used in order by
        /// SelectNextAvailableColor.
        /// </summary>
        private static readonly IList<Color> s_palette = new Color[]
        {
            Color.FromRgb(0, 0, 0),
            Color.FromRgb(0, 0, 170),
            Color.FromRgb(0, 170, 0),
            Color.FromRgb(0, 170, 170),
            Color.FromRgb(170, 0, 0),
            Color.FromRgb(170, 0, 170),
            Color.FromRgb(170, 85, 0),
            Color.FromRgb(170, 170, 170),
            Color.FromRgb(85, 85, 85),
            Color.FromRgb(85, 85, 255),
            Color.FromRgb(85, 255, 85),
            Color.FromRgb(85, 255, 255),
            Color.FromRgb(255, 85, 85),
            Color.FromRgb(255, 85, 255),
            Color.FromRgb(255, 255, 85)
        };

        private Color m_selectedColor;
    }
    /// <summary>
    /// Holds the shared dataset and legend factory so that each dialog it creates gets the same
    /// dependencies.
    /// </summary>
    public class DialogViewModelFactory : IDialogViewModelFactory
    {
        public DialogViewModelFactory(IDataSetDatabase datasetDatabase, ILegendFactory legendFactory)
        {
            if (datasetDatabase == null) throw new ArgumentNullException("datasetDatabase");
            if (legendFactory == null) throw new ArgumentNullException("legendFactory");

            m_datasetDatabase = datasetDatabase;
            m_legendFactory = legendFactory;
        }

        public IDialogViewModel Create()
        {
            return new DialogViewModel(m_datasetDatabase, m_legendFactory);
        }

        private readonly IDataSetDatabase m_datasetDatabase;
        private readonly ILegendFactory m_legendFactory;
    }
    /// <summary>
    /// Pairs a plot model with its controller so the view can bind both through one object.
    /// </summary>
    public class PlotViewModel: IPlotViewModel
    {
        public PlotViewModel(PlotModel model, IPlotController controller)
        {
            if (model == null) throw new ArgumentNullException("model");
            if (controller == null) throw new ArgumentNullException("controller");

            Model = model;
            Controller = controller;
        }

        public PlotModel Model { get; }
        public IPlotController Controller { get; }
    }
    /// <summary>
    /// Builds the legend that ties a cable choice, an environment and a plotted series together.
    /// </summary>
    public class LegendFactory : ILegendFactory
    {
        public ILegend Create(ICableDiameter cableDiameter, IEnvironment environment, LineSeries series)
        {
            return new Legend(cableDiameter, environment, series);
        }
    }
    /// <summary>
    /// One fitted curve for a cable and environment pair. MaxX is the distance in metres where
    /// sampling stops. Coefficients run from the highest power down to the constant term, the last
    /// element.
    /// </summary>
    public class Polynomial
    {
        public Polynomial(
            CableDiameterCode cd, EnvironmentCode env, double maxX, double[] coefficients)
        {
            if (coefficients == null) throw new ArgumentNullException("coefficients");

            CableDiameter = cd;
            Environment = env;
            MaxX = maxX;
            Coefficients = coefficients;
        }

        public CableDiameterCode CableDiameter { get; }

        public EnvironmentCode Environment { get; }

        public double MaxX { get; }

        public double[] Coefficients { get; }
    }
    public class CableDiameter : ICableDiameter
    {
        public CableDiameter(string label, CableDiameterCode code)
        {
            if (label == null) throw new ArgumentNullException("label");

            Label = label;
            Code = code;
        }

        public string Label { get; }

        public CableDiameterCode Code { get; }
    }
    /// <summary>
    /// Holds the fitted polynomials and turns one of them into plot points in km and Mb/s.
    /// </summary>
    public class DataSetDatabase : IDataSetDatabase
    {
        public IEnumerable<DataPoint> GetDataPoints(CableDiameterCode cableDiameter,
            EnvironmentCode environment)
        {
            // Single throws an InvalidOperationException if the pair has no entry or more than one
            // entry in the table.
            var polynomial = m_polynomials.Single(p => p.CableDiameter == cableDiameter && p.Environment == environment);
            // Samples every 10 m from 0 up to but not including MaxX. With MaxX 6870 that is 687
            // samples, the last at 6860 m, or 6.86 km. Samples whose rate is negative are skipped
            // rather than clamped, so a series can end before MaxX.
            for (var x = 0.0; x < polynomial.MaxX; x += 10 /*m*/)
            {
                double y;

                y = Calculate(polynomial, x);

                // Expected unit is Mb/s: (kb/s / 1000 kb/1 Mb) = Mb/s
                y /= 1000.0;

                // Rates are capped at 15.3 Mb/s after the unit conversion, so the curve flattens
                // there instead of rising further.
                if (y > 15.3) y = 15.3;

                // no negatives rates.
                if (y >= 0.0)
                    yield return new DataPoint(x / 1000.0 /* /1000.0 -> Expected unit is km, conversion: m -> km */, y);
            }
        }

        /// <summary>
        /// Evaluates the polynomial at x metres. Index i is given power Length - i - 1, so for
        /// coefficients {2, 3, 5} at x = 10 the terms are 2·100, 3·10 and 5, which sum to 235. The
        /// result is in kb/s, which the caller divides by 1000.
        /// </summary>
        private double Calculate(Polynomial p, /*m*/ double x)
        {
            var y = 0.0;
            for (var i = p.Coefficients.Length - 1; i >= 0; i--)
            {
                var term = Math.Pow(x, p.Coefficients.Length - i - 1) * p.Coefficients[i];
                y += term;
            }
            return y;
        }

        /// <summary>
        /// Each cable code has one entry for each of the three environments, for 18 in all. MaxX
        /// values are in metres, and arrays differ in length, so the polynomial degree varies by
        /// entry.
        /// </summary>
        private readonly Polynomial[] m_polynomials = new[]
        {
#region pe0.35
            new Polynomial(CableDiameterCode.Pe035, EnvironmentCode.NoNoise, 6.87e+03 /*m*/, new double[]
            {
                2.6098e-18,
                -6.7808e-14,
                7.0771e-10,
                -3.8411e-06,
                0.012037,
                -23.821,
                27900
            }),
            new Polynomial(CableDiameterCode.Pe035, EnvironmentCode.LightNoise, 6.87e+03 /*m*/, new double[]
            {
                2.919e-18,
                -7.889e-14,
                8.5032e-10,
                -4.7089e-06,
                0.014672,
                -27.428,
                29115
            }),
            new Polynomial(CableDiameterCode.Pe035, EnvironmentCode.MediumNoise, 6.0e+03 /*m*/, new double[]
            {
                7.2581e-11,
                -1.3499e-06,
                0.0091927,
                -27.352,
                30789
            }),
#endregion

#region pe0.40
            new Polynomial(CableDiameterCode.Pe040, EnvironmentCode.NoNoise, 7.8e+03 /*m*/, new double[]
            {
                1.2204e-18,
                -3.6105e-14,
                4.2835e-10,
                -2.6361e-06,
                0.0093366,
                -20.895,
                28031
            }),
            new Polynomial(CableDiameterCode.Pe040, EnvironmentCode.LightNoise, 7.8e+03 /*m*/, new double[]
            {
                1.2529e-18,
                -3.904e-14,
                4.851e-10,
                -3.0952e-06,
                0.011102,
                -23.9,
                29367
            }),
            new Polynomial(CableDiameterCode.Pe040, EnvironmentCode.MediumNoise, 7.16e+03 /*m*/, new double[]
            {
                3.9282e-11,
                -8.5449e-07,
                0.0068063,
                -23.687,
                31172
            }),
#endregion

#region pe0.50
            new Polynomial(CableDiameterCode.Pe050, EnvironmentCode.NoNoise, 1.12e+04 /*m*/, new double[]
            {
                1.3883e-19,
                -5.9287e-15,
                1.0147e-10,
                -8.9982e-07,
                0.0045803,
                -14.677,
                28242
            }),
            new Polynomial(CableDiameterCode.Pe050, EnvironmentCode.LightNoise, 1.12e+04 /*m*/, new double[]
            {
                1.3452e-19,
                -6.0728e-15,
                1.094e-10,
                -1.0125e-06,
                0.0052704,
                -16.477,
                29428
            }),
            new Polynomial(CableDiameterCode.Pe050, EnvironmentCode.MediumNoise, 1.05e+04 /*m*/, new double[]
            {
                7.2372e-12,
                -2.3744e-07,
                0.0028581,
                -15.072,
                30153
            }),
#endregion

#region pe0.60
            new Polynomial(CableDiameterCode.Pe060, EnvironmentCode.NoNoise, 1.54e+04 /*m*/, new double[]
            {
                2.4142e-20,
                -1.3801e-15,
                3.1621e-11,
                -3.7536e-07,
                0.0025575,
                -10.968,
                28241
            }),
            new Polynomial(CableDiameterCode.Pe060, EnvironmentCode.LightNoise, 1.54e+04 /*m*/, new double[]
            {
                2.2525e-20,
                -1.3635e-15,
                3.2942e-11,
                -4.0923e-07,
                0.0028652,
                -12.097,
                29242
            }),
            new Polynomial(CableDiameterCode.Pe060, EnvironmentCode.MediumNoise, 1.48e+04 /*m*/, new double[]
            {
                1.8944e-12,
                -8.6079e-08,
                0.0014364,
                -10.519,
                29290
            }),
#endregion

#region pe0.8
            new Polynomial(CableDiameterCode.Pe080, EnvironmentCode.NoNoise, 2.45e+04 /*m*/, new double[]
            {
                9.1235e-14,
                -7.2349e-09,
                0.00022686,
                -3.5096,
                23431
            }),
            new Polynomial(CableDiameterCode.Pe080, EnvironmentCode.LightNoise, 2.38e+04, new double[]
            {
                1.1633e-13,
                -8.8349e-09,
                0.00026129,
                -3.7786,
                23796
            }),
            new Polynomial(CableDiameterCode.Pe080, EnvironmentCode.MediumNoise, 2.45e+04 /*m*/, new double[]
            {
                1.4561e-13,
                -1.2252e-08,
                0.00037907,
                -5.1738,
                27049
            }),
#endregion

#region pe1.40 siemens
            new Polynomial(CableDiameterCode.Pe140, EnvironmentCode.NoNoise,
                6.735e+04 /*m*/, new double[]
            {
                -3.6316e-28,
                9.8572e-23,
                -1.1049e-17,
                6.5959e-13,
                -2.2577e-08,
                0.00044922,
                -5.2547,
                36455
            }),
            new Polynomial(CableDiameterCode.Pe140, EnvironmentCode.LightNoise, 6.38e+04 /*m*/, new double[]
            {
                -4.2471e-28,
                1.1253e-22,
                -1.2312e-17,
                7.1783e-13,
                -2.4038e-08,
                0.00046918,
                -5.394,
                36630
            }),
            new Polynomial(CableDiameterCode.Pe140, EnvironmentCode.MediumNoise, 5.46e+04 /*m*/, new double[]
            {
                5.8007e-20,
                -4.867e-15,
                -3.1726e-10,
                4.8495e-05,
                -1.8986,
                25932
            }),

#endregion
        };
    }
    /// <summary>
    /// A selectable noise environment: the label the user sees and the code used to find the
    /// matching polynomials. It has no equality override, so instances compare by reference.
    /// </summary>
    public class Environment : IEnvironment
    {
        public Environment(string label, EnvironmentCode code)
        {
            if (label == null) throw new ArgumentNullException("label");

            Label = label;
            Code = code;
        }

        public string Label { get; }

        public EnvironmentCode Code { get; }
    }
}
