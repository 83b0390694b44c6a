/*
 * Boots and tears down the WPF application. Startup can hook the WPF trace sources into a logger,
 * sets the UI language from the current culture, merges vendor colours into the resources, starts
 * background services and controllers through the service locator, and warns about degraded SNMP
 * trap reception or packet capture. Exit reverses this: it detaches tracing, saves settings only
 * if startup got past its checks, stops and disposes the services, and, when SwitchMode asked for
 * the exit, relaunches the executable with the simulation switch toggled and the open project's
 * file as the last argument. The flags m_shuttingDownPrematurely and m_switchingModes carry
 * decisions from startup and SwitchMode into OnExit.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Reflection;
using System.Security.Cryptography.X509Certificates;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Media;
using VendorBranding;
using GalaSoft.MvvmLight.Ioc;
using Microsoft.Practices.ServiceLocation;
using DorroZa.ApplicationServices;
using DorroZa.Common;
using DorroZa.Controllers;
using DorroZa.DataAccess.Projects.Service;
using DorroZa.DataAccess.Settings;
using DorroZa.Diagnostics;
using DorroZa.Gui.UI.Services;
using DorroZa.Gui.ViewModels.Common;
using DorroZa.Gui.ViewModels.Dialogs.Diff;
using DorroZa.Services;
using DorroZa.Services.Cli;
using DorroZa.Services.Scheduling;
using DorroZa.Simulator;

namespace DorroZa.Gui
{
	public partial class App
	{
		/// <summary>
		/// One listener shared by every WPF trace source. OnStartup adds it, and OnExit removes it
		/// only when m_uiTracingEnabled records that it was added.
		/// </summary>
		private WpfTraceLogger m_traceLogger = new WpfTraceLogger(
			TraceOptions.LogicalOperationStack |
			TraceOptions.DateTime |
			TraceOptions.Timestamp |
			TraceOptions.ProcessId |
			TraceOptions.ThreadId |
			TraceOptions.Callstack
		);

		/// <summary>
		/// SwitchMode sets this before calling Shutdown, so OnExit knows to relaunch the process in
		/// the other mode.
		/// </summary>
		private bool m_switchingModes;
		private IDialogService m_dialogService;
		/// <summary>
		/// Starts true and is cleared only at the end of the normal OnStartup branch. While it is
		/// true, OnExit skips saving settings. That covers an exception during startup and the
		/// aborted simulation start.
		/// </summary>
		private bool m_shuttingDownPrematurely = true;
		private bool m_uiTracingEnabled;

		/// <summary>
		/// Static because InitializeServices and FinalizeServices are static. FinalizeServices
		/// waits on it so the listener is not disposed while its start is still running. It stays
		/// null when the packet capture status is not Ok.
		/// </summary>
		private static Task s_lldpListenerStartTask;

		/// <summary>
		/// All three arguments are required. A null throws ArgumentNullException before any
		/// property is set.
		/// </summary>
		public App(Assembly entryAssembly, IVendor vendor, ICommandLineSwitches commandLineSwitches)
		{
			if (entryAssembly == null) throw new ArgumentNullException(nameof(entryAssembly));
			if (vendor == null) throw new ArgumentNullException(nameof(vendor));
			if (commandLineSwitches == null) throw new ArgumentNullException(nameof(commandLineSwitches));

			EntryAssembly = entryAssembly;
			Vendor = vendor;
			CommandLineSwitches = commandLineSwitches;
		}

		public Assembly EntryAssembly { get; set; }
		public IVendor Vendor { get; }
		public ICommandLineSwitches CommandLineSwitches { get; }

		protected override void OnStartup(StartupEventArgs e)
		{
			// With the TraceUi switch, the same logger is attached to all eleven presentation
			// trace sources. OnExit removes it from exactly this list.
			if (CommandLineSwitches.TraceUi)
			{
				PresentationTraceSources.AnimationSource.Listeners.Add(m_traceLogger);
				PresentationTraceSources.DataBindingSource.Listeners.Add(m_traceLogger);
				PresentationTraceSources.DependencyPropertySource.Listeners.Add(m_traceLogger);
				PresentationTraceSources.DocumentsSource.Listeners.Add(m_traceLogger);
				PresentationTraceSources.FreezableSource.Listeners.Add(m_traceLogger);
				PresentationTraceSources.HwndHostSource.Listeners.Add(m_traceLogger);
				PresentationTraceSources.MarkupSource.Listeners.Add(m_traceLogger);
				PresentationTraceSources.NameScopeSource.Listeners.Add(m_traceLogger);
				PresentationTraceSources.ResourceDictionarySource.Listeners.Add(m_traceLogger);
				PresentationTraceSources.RoutedEventSource.Listeners.Add(m_traceLogger);
				PresentationTraceSources.ShellSource.Listeners.Add(m_traceLogger);

				m_uiTracingEnabled = true;
			}

			// Overriding the default metadata of FrameworkElement.Language makes XAML formatting
			// and bindings use the current culture's IETF tag, for example de-DE, instead of the
			// WPF default. It is done before base.OnStartup and before any window is built.
			FrameworkElement.LanguageProperty.OverrideMetadata(
				typeof(FrameworkElement),
				new FrameworkPropertyMetadata(System.Windows.Markup.XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.IetfLanguageTag)));


			// Inserted at index 0, so this is the first merged dictionary. WPF resolves a key
			// found in several merged dictionaries from the last one added, so later dictionaries
			// can override these vendor values.
			Resources.MergedDictionaries.Insert(0, MakeVendorBrandingResources(Vendor));

			base.OnStartup(e);

			// force early creation of view model locator
			Current.TryFindResource("Locator");

			InitializeServices();

			m_dialogService = ServiceLocator.Current.GetInstance<IDialogService>();

			// In simulation mode, the app shuts down at once if QuerySimulationMode returns false.
			// m_shuttingDownPrematurely stays true, so OnExit does not save settings.
			if (CommandLineSwitches.RunSimulation && !ServiceLocator.Current.GetInstance<ISimulationQuery>().QuerySimulationMode())
			{
				Shutdown();
			}
			else
			{
				// Product and vendor names in the messages come from the IVendor registered in the
				// locator, not from the Vendor passed to the constructor.
				IVendor vendor = ServiceLocator.Current.GetInstance<IVendor>();

				// Matches a service named SNMPTRAP, ignoring case, in any state other than
				// Stopped, so StartPending or Paused also trigger the warning. Startup continues
				// either way.
				bool traps = ServiceController.GetServices().Any(s => s.ServiceName.Equals("SNMPTRAP", StringComparison.OrdinalIgnoreCase) && s.Status != ServiceControllerStatus.Stopped);
				if (traps)
				{
					m_dialogService.MessageBox(
						$"It appears that the built in Windows service called \"SNMP Trap\" is running.\r\n" +
						$"{vendor.ProductName} can use this service to receive traps, but not private traps defined by {vendor.VendorName}.\r\n\r\n" +
						$"To receive all traps, please disable the built in Windows service called \"SNMP Trap\",\r\n" +
						$"and restart {vendor.ProductName}.\r\n\r\n" +
						$"DorroZa will run in reduced mode.",
						"SNMP Trap Reception Degraded",
						MessageBoxButton.OK,
						MessageBoxImage.Exclamation
					);
				}

				// At most one packet-capture warning is shown: NotInstalled and NotRunning each
				// have their own message, and Ok or any other status shows none.
				// InitializeServices has already run and started capture only when the status was
				// Ok.
				IWinPcapService winpcapService = ServiceLocator.Current.GetInstance<IWinPcapService>();
				if (winpcapService.PcapStatus == PcapStatus.NotInstalled)
				{
					m_dialogService.MessageBox(
						null,
						$"WinPcap is not installed. In order to enable features like link detection between {vendor.ProductName}\r\n" +
						$"and scanned networks, WinPcap needs to be installed. You can either download it from here: http://www.winpcap.org/\r\n" +
						$"or download and install Wireshark (WinPcap is bundled with Wireshark) from here: https://www.wireshark.org/\r\n\r\n" +
						$"{vendor.ProductName} will run in reduced mode.",
						"Packet capture not possible",
						MessageBoxButton.OK,
						MessageBoxImage.Exclamation
					);
				}
				else if (winpcapService.PcapStatus == PcapStatus.NotRunning)
				{
					m_dialogService.MessageBox(
						null,
						$"WinPcap driver is not running. Please reinstall WinPcap such that it automatically starts drivers at boot up.\r\n" +
						$"{vendor.ProductName} will run in reduced mode.",
						"Packet capture not possible",
						MessageBoxButton.OK,
						MessageBoxImage.Exclamation
					);
				}

				// Reached only when startup was not aborted, so OnExit will save settings.
				m_shuttingDownPrematurely = false;
			}
		}

		/// <summary>
		/// Builds brushes (keys ending in Brush) and raw Color values from the vendor's branding
		/// colours. The selected background colour is stored both as a brush and as a plain colour.
		/// </summary>
		private ResourceDictionary MakeVendorBrandingResources(IVendor vendor)
		{
			ResourceDictionary dictionary = new ResourceDictionary
			{
				["DorroZaDarkColorBrush"] = new SolidColorBrush(MakeSystemColor(vendor.Resources.DarkColor)),
				["DorroZaLightColorBrush"] = new SolidColorBrush(MakeSystemColor(vendor.Resources.LightColor)),
				["DorroZaDarkBorderBrush"] = new SolidColorBrush(MakeSystemColor(vendor.Resources.DarkBorderColor)),
				["DorroZaSelectedBackgroundBrush"] = new SolidColorBrush(MakeSystemColor(vendor.Resources.SelectedBackgroundColor)),
				["DorroZaSelectedForegroundBrush"] = new SolidColorBrush(MakeSystemColor(vendor.Resources.SelectedForegroundColor)),
				["DisabledControlLightColor"] = MakeSystemColor(vendor.Resources.DisabledControlLightColor),
				["DisabledControlDarkColor"] = MakeSystemColor(vendor.Resources.DisabledControlDarkColor),
				["DisabledForegroundColor"] = MakeSystemColor(vendor.Resources.DisabledForegroundColor),
				["SelectedBackgroundColor"] = MakeSystemColor(vendor.Resources.SelectedBackgroundColor),
				["SelectedUnfocusedColor"] = MakeSystemColor(vendor.Resources.SelectedUnfocusedColor),
				["ControlLightColor"] = MakeSystemColor(vendor.Resources.ControlLightColor),
				["ControlMediumColor"] = MakeSystemColor(vendor.Resources.ControlMediumColor),
				["ControlDarkColor"] = MakeSystemColor(vendor.Resources.ControlDarkColor),
				["ControlMouseOverColor"] = MakeSystemColor(vendor.Resources.ControlMouseOverColor),
				["ControlPressedColor"] = MakeSystemColor(vendor.Resources.ControlPressedColor),
				["GlyphColor"] = MakeSystemColor(vendor.Resources.GlyphColor),
			};

			return dictionary;
		}

		/// <summary>
		/// Copies only red, green and blue. FromRgb sets alpha to 255, so every vendor colour is
		/// fully opaque.
		/// </summary>
		private System.Windows.Media.Color MakeSystemColor(VendorBranding.Color color)
		{
			return System.Windows.Media.Color.FromRgb(color.Red, color.Green, color.Blue);
		}

		/// <summary>
		/// Teardown order: detach tracing, save settings, read the open project's file name,
		/// finalize the services, then relaunch if switching modes. The file name is read before
		/// FinalizeServices runs.
		/// </summary>
		protected override void OnExit(ExitEventArgs e)
		{
			if (m_uiTracingEnabled)
			{
				PresentationTraceSources.AnimationSource.Listeners.Remove(m_traceLogger);
				PresentationTraceSources.DataBindingSource.Listeners.Remove(m_traceLogger);
				PresentationTraceSources.DependencyPropertySource.Listeners.Remove(m_traceLogger);
				PresentationTraceSources.DocumentsSource.Listeners.Remove(m_traceLogger);
				PresentationTraceSources.FreezableSource.Listeners.Remove(m_traceLogger);
				PresentationTraceSources.HwndHostSource.Listeners.Remove(m_traceLogger);
				PresentationTraceSources.MarkupSource.Listeners.Remove(m_traceLogger);
				PresentationTraceSources.NameScopeSource.Listeners.Remove(m_traceLogger);
				PresentationTraceSources.ResourceDictionarySource.Listeners.Remove(m_traceLogger);
				PresentationTraceSources.RoutedEventSource.Listeners.Remove(m_traceLogger);
				PresentationTraceSources.ShellSource.Listeners.Remove(m_traceLogger);
			}

			// Settings are saved only after a completed startup. Any exception from the lookup or
			// the save is swallowed so shutdown carries on.
			if (!m_shuttingDownPrematurely)
			{
				try
				{
					IAppSettings settings = ServiceLocator.Current.GetInstance<IAppSettings>();
					ServiceLocator.Current.GetInstance<IAppSettingsService>().Save(settings);
				}
				catch
				{
					// ignored
				}
			}

			// Null when no project is open; the relaunch then gets no file argument.
			string fileName = ServiceLocator.Current.GetInstance<IGlobalState>().CurrentlyOpenProject?.FileName;

			FinalizeServices();

			base.OnExit(e);

			// Example: switching into simulation with arguments -v old.prj and project
			// C:\Net\site.prj open. --simulate is appended, old.prj is dropped as a non-switch
			// argument, and the path is appended last, giving "-v" "--simulate" "C:\Net\site.prj".
			if (m_switchingModes)
			{
				string exeName = Assembly.GetEntryAssembly().Location;
				// Skip(1) drops the executable path, which GetCommandLineArgs returns first.
				List<string> args = Environment.GetCommandLineArgs().Skip(1).ToList();

				if (CommandLineSwitches.RunSimulation)
				{
					// remove existing simulation switches
					string[] existing = args.Where(a => a.StartsWith("--simulate")).ToArray();
					// Matches are collected first and then removed one by one. List.Remove drops
					// only the first equal item, so each duplicate is removed by its own entry in
					// the array.
					foreach (string e2 in existing) args.Remove(e2);
				}
				else
				{
					// add simulation switch
					args.Add("--simulate");
				}

				// remove filenames from args
				string[] fns = args.Where(a => !a.StartsWith("-")).ToArray();
				// Every argument not starting with "-" counts as a file name and is dropped. This
				// includes a value given as a separate argument after a switch.
				foreach (string fn in fns) args.Remove(fn);

				// add current filename as last arg
				if (fileName != null) args.Add(fileName);

				// Each argument is wrapped in double quotes, with embedded quotes doubled: a"b
				// becomes "a""b". The results are joined with spaces into one command line.
				string escapedArgs = string.Join(" ", args.Select(a => a.Replace("\"", "\"\"")).Select(a => $"\"{a}\""));

				// The new process starts after base.OnExit has run, and the current one then
				// exits.
				Process.Start(exeName, escapedArgs);
			}
		}

		/// <summary>
		/// Static so it can run without an App instance. Order: migrate project files, start the
		/// scheduling engine, subscribe to trap host failures before starting the host so a failure
		/// during Start is reported, bootstrap standard operations, start the controllers, hook up
		/// diff display, and start packet capture and LLDP only when capture status is Ok.
		/// </summary>
		public static void InitializeServices()
		{
			IMigrationService migrationService = ServiceLocator.Current.GetInstance<IMigrationService>();
			migrationService.MigrateProjectFiles();

			ServiceLocator.Current.GetInstance<DorroZa.Services.Scheduling.IEngine>().Start();

			ServiceLocator.Current.GetInstance<ISnmpTrapHost>().ServerThreadFailed += OnSnmpTrapHostServerFailed;
			ServiceLocator.Current.GetInstance<ISnmpTrapHost>().Start();
			ServiceLocator.Current.GetInstance<IStandardOperations>().Bootstrap();
			ServiceLocator.Current.GetInstance<ISnmpAutoRefreshController>().Start();
			ServiceLocator.Current.GetInstance<ISnmpTrapController>().Start();
			ServiceLocator.Current.GetInstance<IAutomaticBackupController>().Start();
			ServiceLocator.Current.GetInstance<ILinkController>().Start();
			ServiceLocator.Current.GetInstance<IBaselineController>().Start();
			ServiceLocator.Current.GetInstance<ISelfLinkController>().Start();
			ServiceLocator.Current.GetInstance<IOperationStatusController>().Start();
			ServiceLocator.Current.GetInstance<IAutoDiscoveryController>().Start();

			ServiceLocator.Current.GetInstance<IDiffer>().RequestShowDiffContent += OnRequestShowDiffContent;

			IWinPcapService winpcapService = ServiceLocator.Current.GetInstance<IWinPcapService>();
			if (winpcapService.PcapStatus == PcapStatus.Ok)
			{
				ServiceLocator.Current.GetInstance<IWinPcapService>().Start();
				// The LLDP start runs asynchronously, and startup does not wait for it. The
				// continuation only logs the fault or success, so a failed start never reaches the
				// caller. The continuation task is kept for FinalizeServices.
				s_lldpListenerStartTask = ServiceLocator.Current.GetInstance<ILldpListener>().StartAsync().ContinueWith(
					t =>
					{
						if (t.IsFaulted)
							ServiceLocator.Current.GetInstance<log4net.ILog>().Error("LLDP listener failed to start.", t.Exception);
						else
							ServiceLocator.Current.GetInstance<log4net.ILog>().Debug("LLDP listener started.");
					}
				);
			}
		}

		/// <summary>
		/// Reverses InitializeServices: waits for the pending LLDP start, unhooks and stops the
		/// trap host and packet capture, cancels running commands, unhooks the diff handler, and
		/// disposes controllers and services. It shuts log4net down last, so logging after it
		/// returns is lost.
		/// </summary>
		public static void FinalizeServices()
		{
			log4net.ILog log = ServiceLocator.Current.GetInstance<log4net.ILog>();
			log.Debug("Finalizing services in App.FinalizeServices().");

			if (s_lldpListenerStartTask != null)
			{
				try
				{
					// Blocks until the logging continuation has run. Any exception from it is
					// logged and ignored so finalization goes on.
					s_lldpListenerStartTask.Wait();
				}
				catch (Exception ex)
				{
					log.Debug("Unexpected exception from LLDP start listener task.", ex);
				}
			}

			ServiceLocator.Current.GetInstance<ISnmpTrapHost>().ServerThreadFailed -= OnSnmpTrapHostServerFailed;
			ServiceLocator.Current.GetInstance<ISnmpTrapHost>().Stop();
			ServiceLocator.Current.GetInstance<IWinPcapService>().Stop();

			ICommandRunnerService commandRunner = ServiceLocator.Current.GetInstance<ICommandRunnerService>();
			// A null task means there is nothing to wait for. Otherwise the continuation sets the
			// event, and RunFramesUntil keeps pumping UI frames while polling it with WaitOne(0),
			// so the UI thread keeps processing messages while the commands finish cancelling.
			Task task = commandRunner.CancelAll();
			if (task != null)
			{
				using (ManualResetEvent finished = new ManualResetEvent(false))
				{
					task.ContinueWith(t => finished.Set());
					ServiceLocator.Current.GetInstance<IUIThreadSynchronizer>().RunFramesUntil(() => finished.WaitOne(0));
				}
			}
			log.Debug("All commands within CurrentlyOpenProject?.Network() has terminated.");

			ServiceLocator.Current.GetInstance<IDiffer>().RequestShowDiffContent -= OnRequestShowDiffContent;

			ServiceLocator.Current.GetInstance<IOperationStatusController>().Dispose();
			ServiceLocator.Current.GetInstance<ISnmpAutoRefreshController>().Dispose();
			ServiceLocator.Current.GetInstance<IAutomaticBackupController>().Dispose();
			ServiceLocator.Current.GetInstance<ISnmpTrapController>().Dispose();
			ServiceLocator.Current.GetInstance<ILinkController>().Dispose();
			ServiceLocator.Current.GetInstance<IBaselineController>().Dispose();
			ServiceLocator.Current.GetInstance<ISelfLinkController>().Dispose();
			ServiceLocator.Current.GetInstance<IAutoDiscoveryController>().Dispose();
			ServiceLocator.Current.GetInstance<ApplicationServices.Alarms.IAlarmService>().Dispose();
			ServiceLocator.Current.GetInstance<IStandardOperations>().ApplicationShutdown();
			ServiceLocator.Current.GetInstance<IInterpreterService>().Dispose();
			ServiceLocator.Current.GetInstance<ILocalInterface>().Dispose();
			ServiceLocator.Current.GetInstance<ILldpListener>().Dispose();
			ServiceLocator.Current.GetInstance<ISnmpTrapHost>().Dispose();
			ServiceLocator.Current.GetInstance<DorroZa.Services.Scheduling.IEngine>().Dispose();
			ServiceLocator.Current.GetInstance<ITempFileSystemService>().Dispose();
			ServiceLocator.Current.GetInstance<IProjectService>().Dispose();
			ServiceLocator.Current.GetInstance<DorroZa.Diagnostics.IEngine>().Dispose();
			ServiceLocator.Current.GetInstance<ApplicationServices.Syslog.IService>().Dispose();
			log.Debug("Finished finalizing services in App.FinalizeServices().");

			log4net.LogManager.Shutdown();
		}

		/// <summary>
		/// Raised by IDiffer. The diff dialog is shown modeless so the caller is not blocked, and
		/// whenDisposed is passed to the view model factory.
		/// </summary>
		private static void OnRequestShowDiffContent(string diffContent, Action whenDisposed)
		{
			IDialogViewModel vm = ServiceLocator.Current.GetInstance<IDialogViewModelFactory>().Create(diffContent, whenDisposed);
			ServiceLocator.Current.GetInstance<IDialogService>().ShowModeless(vm);
		}

		/// <summary>
		/// The handler hands its work to the UI thread through CallAsync. If the main window has
		/// not loaded yet, the message waits for its Loaded event so it does not appear before the
		/// window.
		/// </summary>
		private static void OnSnmpTrapHostServerFailed(Exception exception)
		{
			IUIThreadSynchronizer synchronizer = ServiceLocator.Current.GetInstance<IUIThreadSynchronizer>();
			synchronizer.CallAsync(() =>
			{
				Action showAction = () =>
				{
					IDialogService dialog = ServiceLocator.Current.GetInstance<IDialogService>();
					dialog.MessageBox(
						"DorroZa cannot listen for SNMP traps. The most likely reason\r\n" +
						"for this is that another SNMP trap host is running on your system.\r\n" +
						"If you have installed any SNMP software package, be sure to disable\r\n" +
						"any trap host services that comes with the package, if you want to\r\n" +
						"receive traps in DorroZa.",
						"Warning",
						MessageBoxButton.OK,
						MessageBoxImage.Exclamation
					);
				};

				if (Current.MainWindow.IsLoaded)
					showAction();
				else
					Current.MainWindow.Loaded += (sender, args) => showAction();
			}, false);
		}

		/// <summary>
		/// The flag must be set before Shutdown, because Shutdown leads to OnExit, which reads it
		/// to decide whether to relaunch.
		/// </summary>
		public void SwitchMode()
		{
			m_switchingModes = true;
			Shutdown();
		}
	}
}
