/*
 * Builds the Autofac container that supplies the WPF application's services and view models, and
 * hands a few root view models to XAML bindings. The constructor picks a small design-time graph
 * or the full runtime graph, registers the finished container into itself and, at runtime, fills
 * the report registry. The runtime build sets up log4net in code and registers every service. When
 * simulation is switched on, it replaces the parts that touch devices, network or host with
 * simulator-backed ones. It then builds the container, lets the vendor initialise and points the
 * global service locator at it. The properties resolve through that locator, so they work only
 * after a build has set it.
 */
using Autofac;
using Autofac.Builder;
using IContainer = Autofac.IContainer;
using Application = System.Windows.Application;
using Environment = System.Environment;
using Exception = System.Exception;
using GalaSoft.MvvmLight;
using log4net;
using log4net.Appender;
using log4net.Layout;
using log4net.Repository.Hierarchy;
using Microsoft.Practices.ServiceLocation;
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.ServiceProcess;
using System.Threading.Tasks;
using VendorBranding;
using DorroZa.ApplicationServices;
using DorroZa.ApplicationServices.Alarms;
using DorroZa.ApplicationServices.Alarms.Thresholds;
using DorroZa.ApplicationServices.BasicSetup;
using DorroZa.ApplicationServices.Cli;
using DorroZa.ApplicationServices.Clipart;
using DorroZa.ApplicationServices.CommandRunner;
using DorroZa.ApplicationServices.Cpu;
using DorroZa.ApplicationServices.Discovery;
using DorroZa.ApplicationServices.Filtering;
using DorroZa.ApplicationServices.FirmwareUpgrade;
using DorroZa.ApplicationServices.Frnt;
using DorroZa.ApplicationServices.Links;
using DorroZa.ApplicationServices.Password;
using DorroZa.ApplicationServices.Ports.Ethernet;
using DorroZa.ApplicationServices.Ports.Shdsl;
using DorroZa.ApplicationServices.ProjectTemplates.Export;
using DorroZa.ApplicationServices.ProjectTemplates.NetworkBuilder;
using DorroZa.ApplicationServices.ProjectTemplates.NetworkBuilder.Internal;
using DorroZa.ApplicationServices.Reports;
using DorroZa.ApplicationServices.Rstp;
using DorroZa.ApplicationServices.Security.Routing;
using DorroZa.ApplicationServices.Security.Vulnerabilities;
using DorroZa.ApplicationServices.Shortcut;
using DorroZa.ApplicationServices.Snmp;
using DorroZa.ApplicationServices.Syslog;
using DorroZa.ApplicationServices.Syslog.Persistence;
using DorroZa.ApplicationServices.Vlan;
using DorroZa.Cli;
using DorroZa.Cli.Client;
using DorroZa.Cli.Client.LowLevel;
using DorroZa.Cli.Fenbeza.Client;
using DorroZa.Cli.TaldeVik.Client;
using DorroZa.Commands;
using DorroZa.Commands.Talrono;
using DorroZa.Commands.Fenbeza;
using DorroZa.Commands.TaldeVik;
using DorroZa.Common;
using DorroZa.Common.IpConfig;
using DorroZa.Controllers;
using DorroZa.DataAccess.ProjectTemplates;
using DorroZa.DataAccess.Projects.Service;
using DorroZa.DataAccess.Settings;
using DorroZa.Diagnostics;
using DorroZa.Diagnostics.Descriptors;
using DorroZa.Diagnostics.Processor;
using DorroZa.Gui.ViewModels.BottomTabs.AlarmList;
using DorroZa.Gui.ViewModels.BottomTabs.CommunicationSummary;
using DorroZa.Gui.ViewModels.BottomTabs.DeviceList;
using DorroZa.Gui.ViewModels.BottomTabs.ProjectAttachments;
using DorroZa.Gui.ViewModels.BottomTabs.Simulator;
using DorroZa.Gui.ViewModels.BottomTabs.Syslog;
using DorroZa.Gui.ViewModels.BottomTabs.Traps;
using DorroZa.Gui.ViewModels.Common;
using DorroZa.Gui.ViewModels.Dialogs.AddConnection;
using DorroZa.Gui.ViewModels.Dialogs.ApplicationSettings;
using DorroZa.Gui.ViewModels.Dialogs.ConfigCopy;
using DorroZa.Gui.ViewModels.Dialogs.ConfigManager;
using DorroZa.Gui.ViewModels.Dialogs.Diff;
using DorroZa.Gui.ViewModels.Dialogs.DeviceAccess;
using DorroZa.Gui.ViewModels.Dialogs.DeviceImport;
using DorroZa.Gui.ViewModels.Dialogs.NetworkScreenshot;
using DorroZa.Gui.ViewModels.Dialogs.PasswordConfig;
using DorroZa.Gui.ViewModels.Dialogs.ProjectSettings;
using DorroZa.Gui.ViewModels.Dialogs.Replace;
using DorroZa.Gui.ViewModels.Dialogs.Reports;
using DorroZa.Gui.ViewModels.Dialogs.ShdslReachCalc;
using DorroZa.Gui.ViewModels.Diagnostics;
using DorroZa.Gui.ViewModels.Filtering;
using DorroZa.Gui.ViewModels.LogicalNetwork;
using DorroZa.Gui.ViewModels.LogicalNetwork.Explorer;
using DorroZa.Gui.ViewModels.PhysicalNetwork;
using DorroZa.Gui.ViewModels.PhysicalNetwork.ConnectionProperties;
using DorroZa.Gui.ViewModels.RightHandSideTabs;
using DorroZa.Gui.ViewModels.RightHandSideTabs.BasicSetup;
using DorroZa.Gui.ViewModels.RightHandSideTabs.Cli;
using DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Backup;
using DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Cpu;
using DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Frnt;
using DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.GeneralSettings;
using DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Password;
using DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Ports.Ethernet;
using DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Ports.Shdsl;
using DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Rstp;
using DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Snmp;
using DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Vlan;
using DorroZa.Gui.ViewModels.RightHandSideTabs.FirmwareUpgrade;
using DorroZa.Gui.ViewModels.RightHandSideTabs.Security;
using DorroZa.Gui.ViewModels.RightHandSideTabs.Security.Hardening;
using DorroZa.Gui.ViewModels.RightHandSideTabs.Security.Hardening.Management;
using DorroZa.Gui.ViewModels.RightHandSideTabs.Security.Hardening.Routing;
using DorroZa.Gui.ViewModels.RightHandSideTabs.Security.MacFilter;
using DorroZa.Gui.ViewModels.RightHandSideTabs.Security.ConfigurationBaselines;
using DorroZa.Gui.ViewModels.RightHandSideTabs.Security.PortAccess8021x;
using DorroZa.Models;
using DorroZa.Models.Extensions;
using DorroZa.Models.LogicalNetwork;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services;
using DorroZa.Services.Backup;
using DorroZa.Services.Cli;
using DorroZa.Services.Config;
using DorroZa.Services.Talrono;
using DorroZa.Services.Discovery.SdMdns;
using DorroZa.Services.Fenbeza;
using DorroZa.Services.Scheduling;
using DorroZa.Services.TaldeVik;
using DorroZa.Services.TaldeVik.CPU;
using DorroZa.Services.TaldeVik.Eth;
using DorroZa.Services.TaldeVik.FirmwareOptimizer;
using DorroZa.Services.TaldeVik.Fdb;
using DorroZa.Services.TaldeVik.Frnt;
using DorroZa.Services.TaldeVik.Security;
using DorroZa.Services.TaldeVik.Security.Hardening.Management;
using DorroZa.Services.TaldeVik.Security.Hardening.Routing;
using DorroZa.Services.TaldeVik.Security.MacFilter;
using DorroZa.Services.TaldeVik.Security.PortAccess8021x;
using DorroZa.Services.TaldeVik.Shdsl;
using DorroZa.Services.TaldeVik.Sys;
using DorroZa.Services.TaldeVik.Vlan;
using DorroZa.Simulator;
using DorroZa.Syslog;
using DorroZa.Gui.ViewModels.BottomTabs;
using DorroZa.Gui.CrashDump;
using System.Windows;
using DorroZa.Gui.View.BottomTabs.AlarmList;
using DorroZa.Gui.ViewModels.Dialogs;
using DorroZa.Reports.Common;
using DorroZa.ApplicationServices.Ports;

namespace DorroZa.Gui.ViewModels
{
    /// <summary>
    /// Each construction builds a new container and points the process-wide ServiceLocator at it.
    /// When several locators exist, the one constructed last decides what ServiceLocator.Current
    /// resolves, and that includes the properties of instances built earlier.
    /// </summary>
    public class ViewModelLocator
    {
        /// <summary>
        /// XAML creates the locator through this constructor. Outside a running App every argument
        /// read from Application.Current is null, and file logging is always switched on here.
        /// </summary>
        public ViewModelLocator() : this(
            (Application.Current as App)?.EntryAssembly, 
            (Application.Current as App)?.Vendor, 
            (Application.Current as App)?.CommandLineSwitches, 
            logToFile:true, 
            logToConsole:false) // During unit testing the above cast will return null
        {
        }

        /// <summary>
        /// Tests and other hosts can pass their own assembly, vendor and switches, and choose where
        /// logging goes. At runtime commandLineSwitches must not be null, because Initialize reads
        /// it for the log folder, log level, CLI traffic flag and simulation mode.
        /// </summary>
        public ViewModelLocator(
            Assembly entryAssembly, 
            IVendor vendor, 
            ICommandLineSwitches commandLineSwitches, 
            bool logToFile, 
            bool logToConsole)
        {
            // Everything that can fail during setup sits in this block: either build path, the
            // self-registration and the reports lookup. Any such failure reaches the logging catch
            // below and then propagates to whoever created the locator.
            try
            {
                // The designer gets a small container with only what the design-time views need. A
                // running application gets the full object graph.
                IocContainer = ViewModelBase.IsInDesignModeStatic
                    ? InitializeDesignTime()
                    : Initialize(
                        entryAssembly, 
                        vendor, 
                        commandLineSwitches,
                        logToFile,
                        logToConsole);

                // The built container registers itself as IContainer, so components can take it as
                // a dependency. Update adds the registration to the container that already exists
                // instead of building a second one.
                ContainerBuilder builder = new ContainerBuilder();
                // The registered instance is the container object itself, so resolving IContainer
                // gives back IocContainer, not a copy or a nested lifetime scope.
                builder.RegisterInstance(IocContainer).As<IContainer>();
                
                // Update runs in design mode as well, so the design-time container can also hand
                // out IContainer. It has to follow the assignment of IocContainer, because the
                // instance being registered is that container.
                builder.Update(IocContainer);

                // Only the runtime container registers the reports service, so the registry is
                // filled only outside design mode.
                if(ViewModelBase.IsInDesignModeStatic == false)
                    Registry.RegisterReports(IocContainer.Resolve<DorroZa.ApplicationServices.Reports.IService>());

            }
            catch (Exception e)
            {
                // The failure is logged through DesignTime.Log before it is rethrown, so it can
                // still be seen when the designer hides the exception. A bare throw keeps the
                // original stack trace.
                DesignTime.Log("Failure in Initialize", e);
                throw;
            }
        }

        /// <summary>
        /// Get-only and assigned once in the constructor. It holds the container that the chosen
        /// branch built, plus the IContainer self-registration added afterwards. If construction
        /// throws, no locator object exists to read it from.
        /// </summary>
        public IContainer IocContainer { get; }

        /// <summary>
        /// Builds the container the XAML designer uses and points the service locator at it.
        /// </summary>
        private IContainer InitializeDesignTime()
        {
            // In the designer, requests for System or System.Core are answered with the copy
            // already loaded, matched by simple name and ignoring case, whatever version was asked
            // for. Returning null for every other name leaves normal resolution and its failure in
            // place.
            AppDomain.CurrentDomain.AssemblyResolve += (sender, args) =>
            {
                // AssemblyName splits the requested display name into its parts. A request that
                // also carries version, culture and public key parts still yields just the simple
                // name, such as System.Core, in Name.
                var assemblyName = new AssemblyName(args.Name);
                // Only these two simple names get an answer. The requested name is lowered before
                // the comparison, so System, system and SYSTEM.CORE all match.
                if(assemblyName.Name.ToLower() == "system" || 
                   assemblyName.Name.ToLower() == "system.core")
                    return AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(ass => string.Equals(ass.GetName().Name, assemblyName.Name, StringComparison.OrdinalIgnoreCase));
                return null;
            };

            // The design-time graph shares its first registrations with Initialize. It has no
            // log4net setup, no command line switches, no MainViewModel and no device services, so
            // the designer can only build views whose dependencies are registered here.
            var builder = new ContainerBuilder();

            // The same named logger as at runtime is handed out, but this path adds no appenders
            // to log4net.
            builder.RegisterInstance(LogManager.GetLogger("App")).As<ILog>();
            // The settings service, the settings and the app state are singletons here, as they
            // are at runtime, so every design-time view bound to them shares one object of each.
            builder.RegisterType<AppSettingsService>().As<IAppSettingsService>().SingleInstance();
            builder.RegisterType<AppSettings>().As<IAppSettings>().SingleInstance();
            builder.RegisterType<AppStateViewModel>().SingleInstance();

            // FileSystemService is registered without SingleInstance, so each consumer gets its
            // own object.
            builder.RegisterType<FileSystemService>().As<IFileSystemService>();
            // The designer has no App and so no entry assembly. The environment therefore
            // describes the GUI assembly that holds this class.
            builder.RegisterInstance(new ApplicationEnvironment(GetType().Assembly)).As<IApplicationEnvironment>();

            // ResourcesViewModel and AppStateViewModel are the only types read by this class's
            // properties that the design-time container registers. Main, DeviceContextMenu and
            // AlarmTabFlashController ask for types that only Initialize registers.
            builder.RegisterType<ResourcesViewModel>().SingleInstance();

            // Selection is a singleton, so all design-time views see one shared selection object.
            builder.RegisterType<SelectionService>().As<ISelectionService>().SingleInstance();

            // UserInputService gets a new instance on every resolve, as it does in the runtime
            // graph.
            builder.RegisterType<UserInputService>().As<IUserInputService>();

            // The vendor branding dll is loaded only when a build output folder is known.
            // Otherwise IVendor stays unregistered at design time.
            if (DesignTime.OutputBuildDirectory != null)
            {
                // Assembly.Location is the full path of the file the GUI assembly was loaded from.
                // GetDirectoryName strips the file name, which leaves the folder where the vendor
                // dll is placed and loaded.
                string locationOfCompiledGuiAssembly = Path.GetDirectoryName(typeof(ViewModelLocator).Assembly.Location);
                // The destination is the vendor dll name inside that folder. The copy source is
                // the same file name under DesignTime.OutputBuildDirectory.
                string destination = Path.Combine(locationOfCompiledGuiAssembly, "DorroZa.Vendor.dll");
                // The dll is copied next to the compiled GUI assembly only if no copy is there
                // yet, so an existing copy is never overwritten.
                if (!File.Exists(destination)) File.Copy(Path.Combine(DesignTime.OutputBuildDirectory, "DorroZa.Vendor.dll"), destination);
                // The object is created by type name from the dll in the GUI assembly's folder.
                // The explicit cast throws InvalidCastException if the created object is not an
                // IVendor, and the constructor's catch then logs and rethrows it.
                IVendor vendor = (IVendor)ReflectionUtilities.CreateObjectDynamically("DorroZa.Vendor.dll", "DorroZa.Vendor.Branding", locationOfCompiledGuiAssembly);
                // Registering the vendor lets design-time view models that take IVendor be built.
                // Unlike at runtime, the vendor's Initialize method is never called on this path.
                builder.RegisterInstance(vendor).As<IVendor>();
            }

            // Autofac does not check constructor dependencies at Build. A design-time type whose
            // dependency is not registered here fails only when it is first resolved.
            var designtimeContainer = builder.Build();
            // ServiceLocator.Current calls this provider on every read, so each read wraps the
            // same design-time container in a new CustomServiceLocator.
            ServiceLocator.SetLocatorProvider(() => new CustomServiceLocator(designtimeContainer));
            // The caller stores this container as IocContainer and then adds the IContainer
            // registration to it.
            return designtimeContainer;
        }

        /// <summary>
        /// The default log folder is the machine-wide application data folder plus vendor and
        /// product name, for example CommonApplicationData\VendorName\ProductName. The vendor must
        /// not be null.
        /// </summary>
        public static string MakeLogFilePath(IVendor vendor)
        {
            // Path.Combine throws ArgumentNullException if VendorName or ProductName is null.
            // Nothing here creates the folder; it only builds the path string.
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), vendor.VendorName, vendor.ProductName);
        }

        /// <summary>
        /// Sets up log4net in code, then registers every runtime service and view model. It then
        /// builds the container, lets the vendor initialise against it and sets the service
        /// locator.
        /// </summary>
        private IContainer Initialize(
            Assembly entryAssembly, 
            IVendor vendor, 
            ICommandLineSwitches commandLineSwitches, 
            bool logToFile, 
            bool logToConsole)
        {
            // All runtime registrations go into this one builder, and the container is built once
            // at the end. Order matters wherever one interface is registered more than once,
            // because Autofac resolves the last registration.
            var builder = new ContainerBuilder();

            // The same switches object is also read directly during registration: for the log
            // folder, the log level, the CLI traffic flag, the simulation mode and, at simulator
            // creation, the initial simulation file.
            builder.RegisterInstance<ICommandLineSwitches>(commandLineSwitches).As<ICommandLineSwitches>();

            // Appenders are attached to the root logger, so every named logger writes to them.
            Hierarchy hierarchy = (Hierarchy)LogManager.GetRepository();

            // With both flags false no appender is added here. The root level and the Configured
            // flag are still set below, so nothing is written unless the root already holds
            // appenders from elsewhere.
            if (logToFile)
            {
                // In this pattern, %-5level pads the level name to five characters, left aligned,
                // so INFO becomes INFO plus one space and the columns line up. %logger{1} prints
                // only the last dot-separated part of the logger name, so a logger named A.B.C
                // shows as C and the shared App logger as App.
                PatternLayout layout = new PatternLayout
                {
                    ConversionPattern = "%date %thread %-5level %logger{1} - %message%newline"
                };

                // A log4net layout or appender only takes its settings after ActivateOptions has
                // run. Without this call the pattern is not applied.
                layout.ActivateOptions();

                // Appenders are added to the process-wide root and do not replace those already
                // there. Each run of Initialize therefore adds one more file appender to the same
                // root.
                RollingFileAppender roller = new RollingFileAppender();
                // AppendToFile keeps the existing content of LogFile when the application starts
                // again, instead of truncating it.
                roller.AppendToFile = true;
                // A LogDirectory switch replaces the default folder. The file is always named
                // "LogFile" inside whichever folder is chosen.
                roller.File = Path.Combine(commandLineSwitches.LogDirectory ?? MakeLogFilePath(vendor), "LogFile");
                // The layout was activated before it is assigned here. It must be ready before the
                // appender itself is activated below.
                roller.Layout = layout;
                // With date rolling and a static file name, the current log is always "LogFile".
                // Earlier periods are renamed with a date suffix, and at most 30 of those backups
                // are kept.
                roller.RollingStyle = RollingFileAppender.RollingMode.Date;
                roller.StaticLogFileName = true;
                roller.MaxSizeRollBackups = 30;

                // ActivateOptions applies the File, rolling and layout settings made above.
                // Settings changed on the appender after this call are not picked up unless it
                // runs again.
                roller.ActivateOptions();
                // From here on, any logger's message that passes the root level reaches this file.
                hierarchy.Root.AddAppender(roller);
            }

            if (logToConsole)
            {
                // The console gets its own layout object with the same pattern as the file, and it
                // is activated separately.
                PatternLayout layout = new PatternLayout
                {
                    ConversionPattern = "%date %thread %-5level %logger{1} - %message%newline"
                };

                layout.ActivateOptions();

                // The console only shows warnings and worse, even when the root level is set
                // lower.
                ConsoleAppender appender = new ConsoleAppender
                {
                    Threshold = log4net.Core.Level.Warn,
                    Layout = layout
                };

                // Activation applies the Warn threshold and the layout given in the initializer.
                appender.ActivateOptions();
                // When both flags are set, the root holds both appenders. With LogLevel set to
                // Info, an Info message reaches the file but not the console, while a Warn message
                // reaches both.
                hierarchy.Root.AddAppender(appender);
            }

            // If no level is given on the command line, only warnings and worse are logged.
            // Setting Configured marks the repository as set up, so the appenders added in code
            // are used.
            hierarchy.Root.Level = commandLineSwitches.LogLevel ?? log4net.Core.Level.Warn;
            hierarchy.Configured = true;

            // The single "App" logger instance is shared by everything that takes ILog.
            builder.RegisterInstance(LogManager.GetLogger("App")).As<ILog>();
            // These three registrations repeat those of the design-time graph, so the settings,
            // the settings service and the app state are shared singletons in both graphs.
            builder.RegisterType<AppSettingsService>().As<IAppSettingsService>().SingleInstance();
            builder.RegisterType<AppSettings>().As<IAppSettings>().SingleInstance();
            builder.RegisterType<AppStateViewModel>().SingleInstance();

            // FileSystemService is per-resolve, as it is at design time.
            builder.RegisterType<FileSystemService>().As<IFileSystemService>();
            // ApplicationEnvironment describes the entry assembly here, while the design-time
            // container uses the GUI assembly.
            builder.RegisterInstance(new ApplicationEnvironment(entryAssembly)).As<IApplicationEnvironment>();

            // ResourcesViewModel is one shared object, and it is the one the Resources property
            // returns.
            builder.RegisterType<ResourcesViewModel>().SingleInstance();

            // The vendor passed in is registered unchanged. After Build it is resolved back from
            // the container and asked to initialise against the finished container.
            builder.RegisterInstance(vendor).As<IVendor>();
            // XmlIo is one shared object for every consumer of IXmlIo.
            builder.RegisterType<XmlIo>().As<IXmlIo>().SingleInstance();

            // The UI synchronizer is only registered when a WPF application exists.
            // TaskScheduler.FromCurrentSynchronizationContext needs a synchronization context on
            // the calling thread, which should be the UI thread. Without an application, anything
            // that depends on IUIThreadSynchronizer cannot be resolved.
            if (Application.Current != null) 
                builder.RegisterInstance(new UIThreadSynchronizer(
                    Application.Current.Dispatcher, 
                    TaskScheduler.FromCurrentSynchronizationContext())).As<IUIThreadSynchronizer>();

            // GuiActionExecutor and SimulationQuery are registered in both modes; only the
            // device-facing parts change with the simulation switch further down.
            builder.RegisterType<GuiActionExecutor>().As<IGuiActionExecutor>().SingleInstance();
            builder.RegisterType<SimulationQuery>().As<ISimulationQuery>().SingleInstance();

            // Types registered without SingleInstance give a new instance on every resolve. Those
            // marked SingleInstance are shared for the whole life of the container.
            builder.RegisterType<MainViewModel>().As<MainViewModel>().SingleInstance();

            // Type names such as ViewModel and IViewModel repeat across namespaces, so each
            // registration spells out the full namespace. In these tab registrations the class and
            // the interface of a pair come from the same namespace.
            builder.RegisterType<DorroZa.Gui.ViewModels.RightHandSideTabs.ViewModel>().As<DorroZa.Gui.ViewModels.RightHandSideTabs.IViewModel>();
            builder.RegisterType<DorroZa.Gui.ViewModels.RightHandSideTabs.SelectedDevice.ViewModel>().As<DorroZa.Gui.ViewModels.RightHandSideTabs.SelectedDevice.IViewModel>();
            builder.RegisterType<DorroZa.Gui.ViewModels.RightHandSideTabs.SelectedDevice.SelectedViewModelFactory>().As<DorroZa.Gui.ViewModels.RightHandSideTabs.SelectedDevice.ISelectedViewModelFactory>();
            builder.RegisterType<DorroZa.Gui.ViewModels.RightHandSideTabs.SelectedDevice.CommunicationDetails.ViewModel>().As<DorroZa.Gui.ViewModels.RightHandSideTabs.SelectedDevice.CommunicationDetails.IViewModel>();
            builder.RegisterType<DorroZa.Gui.ViewModels.RightHandSideTabs.SelectedDevice.DeviceAttachments.ViewModel>().As<DorroZa.Gui.ViewModels.RightHandSideTabs.SelectedDevice.DeviceAttachments.IViewModel>();
            // The selected device, communication details, device attachments and basic setup view
            // models are all per-resolve, so each consumer gets a fresh object.
            builder.RegisterType<DorroZa.Gui.ViewModels.RightHandSideTabs.BasicSetup.ViewModel>().As<DorroZa.Gui.ViewModels.RightHandSideTabs.BasicSetup.IViewModel>();

            builder.RegisterType<DorroZa.Gui.ViewModels.RightHandSideTabs.FirmwareUpgrade.ViewModel>().As<DorroZa.Gui.ViewModels.RightHandSideTabs.FirmwareUpgrade.IViewModel>();

            // Both CLI tab factories are shared for the life of the container.
            builder.RegisterType<DorroZa.Gui.ViewModels.RightHandSideTabs.Cli.ViewModelFactory>().As<DorroZa.Gui.ViewModels.RightHandSideTabs.Cli.IViewModelFactory>().SingleInstance();
            builder.RegisterType<DorroZa.Gui.ViewModels.RightHandSideTabs.Cli.DeviceViewModelFactory>().As<DorroZa.Gui.ViewModels.RightHandSideTabs.Cli.IDeviceViewModelFactory>().SingleInstance();

            builder.RegisterType<DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.ViewModel>().As<DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.IViewModel>();

            builder.RegisterType<DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Snmp.DeviceViewModelFactory>().As<DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Snmp.IDeviceViewModelFactory>().SingleInstance();
            // IList here is the interface in the SNMP tab namespace, given in full, not
            // System.Collections.IList. List is that tab's own class, and it gets a new instance
            // on each resolve.
            builder.RegisterType<DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Snmp.List>().As<DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Snmp.IList>();
            builder.RegisterType<DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Snmp.ViewModel>().As<DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Snmp.IViewModel>();

            builder.RegisterType<DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.GeneralSettings.CategoryViewModelFactory>().As<DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.GeneralSettings.ICategoryViewModelFactory>().SingleInstance();
            builder.RegisterType<DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.GeneralSettings.SettingViewModelFactory>().As<DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.GeneralSettings.ISettingViewModelFactory>().SingleInstance();
            builder.RegisterType<DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.GeneralSettings.EnumSettingViewModelFactory>().As<DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.GeneralSettings.IEnumSettingViewModelFactory>().SingleInstance();
            builder.RegisterType<DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.GeneralSettings.GroupedSettingsViewModelFactory>().As<DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.GeneralSettings.IGroupedSettingsViewModelFactory>().SingleInstance();
            builder.RegisterType<DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.GeneralSettings.SettingsEditorScopeFactory>().As<DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.GeneralSettings.ISettingsEditorScopeFactory>().SingleInstance();
            builder.RegisterType<DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.GeneralSettings.DeviceViewModelFactory>().As<DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.GeneralSettings.IDeviceViewModelFactory>().SingleInstance();
            // The General Settings tab view model is per-resolve, while all six of its factories
            // above are shared singletons.
            builder.RegisterType<DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.GeneralSettings.ViewModel>().As<DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.GeneralSettings.IViewModel>();

            builder.RegisterType<DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Frnt.ViewModel>().As<DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Frnt.IViewModel>();
            builder.RegisterType<DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Frnt.CouplingViewModelFactory>().As<DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Frnt.ICouplingViewModelFactory>().SingleInstance();
            builder.RegisterType<DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Frnt.ViewModelFactory>().As<DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Frnt.IViewModelFactory>().SingleInstance();
            builder.RegisterType<DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Frnt.PortViewModelFactory>().As<DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Frnt.IPortViewModelFactory>().SingleInstance();
            // TopologyFactory is the one Frnt factory without SingleInstance, so each consumer
            // gets its own factory object.
            builder.RegisterType<DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Frnt.TopologyFactory>().As<DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Frnt.ITopologyFactory>();

            builder.RegisterType<DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Backup.ViewModel>().As<DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Backup.IViewModel>();

            // The RSTP tab view model is per-resolve, and its port and device factories are
            // shared.
            builder.RegisterType<DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Rstp.ViewModel>().As<DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Rstp.IViewModel>();
            builder.RegisterType<DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Rstp.PortViewModelFactory>().As<DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Rstp.IPortViewModelFactory>().SingleInstance();
            builder.RegisterType<DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Rstp.DeviceViewModelFactory>().As<DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Rstp.IDeviceViewModelFactory>().SingleInstance();

            builder.RegisterType<DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Vlan.ViewModel>().As<DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Vlan.IViewModel>();

            // The Ports tab and its Ethernet view model are per-resolve. The Shdsl tab below is
            // per-resolve too, but its factories and its evaluator are shared.
            builder.RegisterType<DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Ports.ViewModel>().As<DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Ports.IViewModel>();
            builder.RegisterType<DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Ports.Ethernet.ViewModel>().As<DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Ports.Ethernet.IViewModel>();

            builder.RegisterType<DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Ports.Shdsl.ViewModel>().As<DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Ports.Shdsl.IViewModel>();
            builder.RegisterType<DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Ports.Shdsl.PortViewModelFactory>().As<DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Ports.Shdsl.IPortViewModelFactory>().SingleInstance();
            builder.RegisterType<DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Ports.Shdsl.DeviceViewModelFactory>().As<DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Ports.Shdsl.IDeviceViewModelFactory>().SingleInstance();
            // One PortSettingsEvaluator object serves everything that resolves
            // IPortSettingsEvaluator.
            builder.RegisterType<DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Ports.Shdsl.PortSettingsEvaluator>().As<DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Ports.Shdsl.IPortSettingsEvaluator>().SingleInstance();

            builder.RegisterType<DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Cpu.ViewModel>().As<DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Cpu.IViewModel>();
            // The CPU tab view model is per-resolve, and its device model factory is shared.
            builder.RegisterType<DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Cpu.DeviceModelFactory>().As<DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Cpu.IDeviceModelFactory>().SingleInstance();

            // The password view model is shared, unlike most tab view models, so its state
            // survives while other tabs are rebuilt.
            builder.RegisterType<DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Password.ViewModel>().As<DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Password.IViewModel>().SingleInstance();
            // The password DeviceFactory is shared like the password view model above it, so both
            // live for the whole lifetime of the container.
            builder.RegisterType<DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Password.DeviceFactory>().As<DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Password.IDeviceFactory>().SingleInstance();

            builder.RegisterType<DorroZa.Gui.ViewModels.RightHandSideTabs.Security.ViewModel>().As<DorroZa.Gui.ViewModels.RightHandSideTabs.Security.IViewModel>();

            // The MAC filter tab view model is per-resolve, while its four factories (address,
            // port, device and scan results) are shared.
            builder.RegisterType<DorroZa.Gui.ViewModels.RightHandSideTabs.Security.MacFilter.ViewModel>().As<DorroZa.Gui.ViewModels.RightHandSideTabs.Security.MacFilter.IViewModel>();
            builder.RegisterType<DorroZa.Gui.ViewModels.RightHandSideTabs.Security.MacFilter.AddressFactory>().As<DorroZa.Gui.ViewModels.RightHandSideTabs.Security.MacFilter.IAddressFactory>().SingleInstance();
            builder.RegisterType<DorroZa.Gui.ViewModels.RightHandSideTabs.Security.MacFilter.PortFactory>().As<DorroZa.Gui.ViewModels.RightHandSideTabs.Security.MacFilter.IPortFactory>().SingleInstance();
            builder.RegisterType<DorroZa.Gui.ViewModels.RightHandSideTabs.Security.MacFilter.DeviceFactory>().As<DorroZa.Gui.ViewModels.RightHandSideTabs.Security.MacFilter.IDeviceFactory>().SingleInstance();
            builder.RegisterType<DorroZa.Gui.ViewModels.RightHandSideTabs.Security.MacFilter.ScanResultsFactory>().As<DorroZa.Gui.ViewModels.RightHandSideTabs.Security.MacFilter.IScanResultsFactory>().SingleInstance();

            // Each hardening view model interface is registered once, so their order here makes no
            // difference to what is resolved.
            builder.RegisterType<DorroZa.Gui.ViewModels.RightHandSideTabs.Security.Hardening.Routing.ViewModel>().As<DorroZa.Gui.ViewModels.RightHandSideTabs.Security.Hardening.Routing.IViewModel>();
            builder.RegisterType<DorroZa.Gui.ViewModels.RightHandSideTabs.Security.Hardening.Management.ViewModel>().As<DorroZa.Gui.ViewModels.RightHandSideTabs.Security.Hardening.Management.IViewModel>();
            builder.RegisterType<DorroZa.Gui.ViewModels.RightHandSideTabs.Security.Hardening.ViewModel>().As<DorroZa.Gui.ViewModels.RightHandSideTabs.Security.Hardening.IViewModel>();

            builder.RegisterType<DorroZa.Gui.ViewModels.RightHandSideTabs.Security.PortAccess8021x.ViewModel>().As<DorroZa.Gui.ViewModels.RightHandSideTabs.Security.PortAccess8021x.IViewModel>();

            // The two baseline factories are shared, and the baseline tab view model after them is
            // per-resolve.
            builder.RegisterType<DorroZa.Gui.ViewModels.RightHandSideTabs.Security.ConfigurationBaselines.ConfigurationBaselineFactory>().As<DorroZa.Gui.ViewModels.RightHandSideTabs.Security.ConfigurationBaselines.IConfigurationBaselineFactory>().SingleInstance();
            builder.RegisterType<DorroZa.Gui.ViewModels.RightHandSideTabs.Security.ConfigurationBaselines.DeviceBaselineFactory>().As<DorroZa.Gui.ViewModels.RightHandSideTabs.Security.ConfigurationBaselines.IDeviceBaselineFactory>().SingleInstance();
            builder.RegisterType<DorroZa.Gui.ViewModels.RightHandSideTabs.Security.ConfigurationBaselines.ViewModel>().As<DorroZa.Gui.ViewModels.RightHandSideTabs.Security.ConfigurationBaselines.IViewModel>();

            // The bottom tab container view model is per-resolve, like the bottom tab view models
            // registered after it, except for the simulator tab, which is registered as a
            // singleton in simulation mode.
            builder.RegisterType<DorroZa.Gui.ViewModels.BottomTabs.ViewModel>().As<DorroZa.Gui.ViewModels.BottomTabs.IViewModel>();

            builder.RegisterType<DorroZa.Gui.ViewModels.BottomTabs.DeviceList.ViewModel>().As<DorroZa.Gui.ViewModels.BottomTabs.DeviceList.IViewModel>();
            builder.RegisterType<DorroZa.Gui.ViewModels.BottomTabs.DeviceList.DeviceViewModelFactory > ().As<DorroZa.Gui.ViewModels.BottomTabs.DeviceList.IDeviceViewModelFactory>().SingleInstance();

            builder.RegisterType<DorroZa.Gui.ViewModels.BottomTabs.Traps.ViewModel>().As<DorroZa.Gui.ViewModels.BottomTabs.Traps.IViewModel>();

            builder.RegisterType<DorroZa.Gui.ViewModels.BottomTabs.CommunicationSummary.ViewModel>().As<DorroZa.Gui.ViewModels.BottomTabs.CommunicationSummary.IViewModel>();

            // The alarm list view model is per-resolve under its interface.
            builder.RegisterType<DorroZa.Gui.ViewModels.BottomTabs.AlarmList.ViewModel>().As<DorroZa.Gui.ViewModels.BottomTabs.AlarmList.IViewModel>();
            builder.RegisterType<DorroZa.Gui.ViewModels.BottomTabs.ProjectAttachments.ViewModel>().As<DorroZa.Gui.ViewModels.BottomTabs.ProjectAttachments.IViewModel>();

            builder.RegisterType<DorroZa.Gui.ViewModels.BottomTabs.Syslog.ViewModel>().As<DorroZa.Gui.ViewModels.BottomTabs.Syslog.IViewModel>();
            builder.RegisterType<DorroZa.Gui.ViewModels.BottomTabs.Syslog.DeviceViewModelFactory>().As<DorroZa.Gui.ViewModels.BottomTabs.Syslog.IDeviceViewModelFactory>().SingleInstance();

            // Registering the class under its own type lets consumers ask for the concrete
            // AlarmList ViewModel. This registration is separate from the interface one. Both are
            // per-resolve, so the two keys never return the same object.
            builder.RegisterType<DorroZa.Gui.ViewModels.BottomTabs.AlarmList.ViewModel>().As<DorroZa.Gui.ViewModels.BottomTabs.AlarmList.ViewModel>();

            // All four diagnostics view model factories are shared singletons.
            builder.RegisterType<DorroZa.Gui.ViewModels.Diagnostics.ViewModelFactory>().As<DorroZa.Gui.ViewModels.Diagnostics.IViewModelFactory>().SingleInstance();
            builder.RegisterType<DorroZa.Gui.ViewModels.Diagnostics.MonitoredDeviceViewModelFactory>().As<DorroZa.Gui.ViewModels.Diagnostics.IMonitoredDeviceViewModelFactory>().SingleInstance();
            builder.RegisterType<DorroZa.Gui.ViewModels.Diagnostics.MeasurementDescriptorViewModelFactory>().As<DorroZa.Gui.ViewModels.Diagnostics.IMeasurementDescriptorViewModelFactory>().SingleInstance();
            builder.RegisterType<DorroZa.Gui.ViewModels.Diagnostics.MeasurementFileExporterFactory>().As<DorroZa.Gui.ViewModels.Diagnostics.IMeasurementFileExporterFactory>().SingleInstance();

            // The logical network view draws on six shared factories: the view model, its layers,
            // nodes and connections, the logic core and the graph.
            builder.RegisterType<DorroZa.Gui.ViewModels.LogicalNetwork.ViewModelFactory>().As<DorroZa.Gui.ViewModels.LogicalNetwork.IViewModelFactory>().SingleInstance();
            builder.RegisterType<DorroZa.Gui.ViewModels.LogicalNetwork.LayerViewModelFactory>().As<DorroZa.Gui.ViewModels.LogicalNetwork.ILayerViewModelFactory>().SingleInstance();
            builder.RegisterType<DorroZa.Gui.ViewModels.LogicalNetwork.NodeViewModelFactory>().As<DorroZa.Gui.ViewModels.LogicalNetwork.INodeViewModelFactory>().SingleInstance();
            builder.RegisterType<DorroZa.Gui.ViewModels.LogicalNetwork.ConnectionViewModelFactory>().As<DorroZa.Gui.ViewModels.LogicalNetwork.IConnectionViewModelFactory>().SingleInstance();
            builder.RegisterType<DorroZa.Gui.ViewModels.LogicalNetwork.LogicCoreFactory>().As<DorroZa.Gui.ViewModels.LogicalNetwork.ILogicCoreFactory>().SingleInstance();
            builder.RegisterType<DorroZa.Gui.ViewModels.LogicalNetwork.GraphFactory>().As<DorroZa.Gui.ViewModels.LogicalNetwork.IGraphFactory>().SingleInstance();

            // The explorer factories for the logical network tree are shared singletons.
            builder.RegisterType<DorroZa.Gui.ViewModels.LogicalNetwork.Explorer.ViewModelFactory>().As<DorroZa.Gui.ViewModels.LogicalNetwork.Explorer.IViewModelFactory>().SingleInstance();
            builder.RegisterType<DorroZa.Gui.ViewModels.LogicalNetwork.Explorer.TreeItemViewModelFactory>().As<DorroZa.Gui.ViewModels.LogicalNetwork.Explorer.ITreeItemViewModelFactory>().SingleInstance();
            builder.RegisterType<DorroZa.Gui.ViewModels.LogicalNetwork.Explorer.TreeItemViewModelFactory>().As<DorroZa.Gui.ViewModels.LogicalNetwork.Explorer.ITreeItemViewModelFactory>().SingleInstance();

            // The physical network view model is per-resolve. The graph, logic core, node and
            // connection factories that follow are shared.
            builder.RegisterType<DorroZa.Gui.ViewModels.PhysicalNetwork.ViewModel>().As<DorroZa.Gui.ViewModels.PhysicalNetwork.IViewModel>();

            builder.RegisterType<DorroZa.Gui.ViewModels.PhysicalNetwork.LogicCoreFactory>().As<DorroZa.Gui.ViewModels.PhysicalNetwork.ILogicCoreFactory>().SingleInstance();
            builder.RegisterType<DorroZa.Gui.ViewModels.PhysicalNetwork.GraphFactory>().As<DorroZa.Gui.ViewModels.PhysicalNetwork.IGraphFactory>().SingleInstance();
            builder.RegisterType<DorroZa.Gui.ViewModels.PhysicalNetwork.DorroZaNodeViewModelFactory>().As<DorroZa.Gui.ViewModels.PhysicalNetwork.IDorroZaNodeViewModelFactory>().SingleInstance();
            builder.RegisterType<DorroZa.Gui.ViewModels.PhysicalNetwork.OemDeviceNodeViewModelFactory>().As<DorroZa.Gui.ViewModels.PhysicalNetwork.IOemDeviceNodeViewModelFactory>().SingleInstance();
            builder.RegisterType<DorroZa.Gui.ViewModels.PhysicalNetwork.VendorDeviceNodeViewModelFactory>().As<DorroZa.Gui.ViewModels.PhysicalNetwork.IVendorDeviceNodeViewModelFactory>().SingleInstance();
            builder.RegisterType<DorroZa.Gui.ViewModels.PhysicalNetwork.UnknownDeviceNodeViewModelFactory>().As<DorroZa.Gui.ViewModels.PhysicalNetwork.IUnknownDeviceNodeViewModelFactory>().SingleInstance();
            builder.RegisterType<DorroZa.Gui.ViewModels.PhysicalNetwork.AggregatePortConnectionViewModelFactory>().As<DorroZa.Gui.ViewModels.PhysicalNetwork.IAggregatePortConnectionViewModelFactory>().SingleInstance();
            builder.RegisterType<DorroZa.Gui.ViewModels.PhysicalNetwork.DorroZaConnectionViewModelFactory>().As<DorroZa.Gui.ViewModels.PhysicalNetwork.IDorroZaConnectionViewModelFactory>().SingleInstance();

            // The connection-properties factories, for connections and for port associations, are
            // shared.
            builder.RegisterType<DorroZa.Gui.ViewModels.PhysicalNetwork.ConnectionProperties.ConnectionViewModelFactory>().As<DorroZa.Gui.ViewModels.PhysicalNetwork.ConnectionProperties.IConnectionViewModelFactory>().SingleInstance();
            builder.RegisterType<DorroZa.Gui.ViewModels.PhysicalNetwork.ConnectionProperties.PortAssociationViewModelFactory>().As<DorroZa.Gui.ViewModels.PhysicalNetwork.ConnectionProperties.IPortAssociationViewModelFactory>().SingleInstance();

            // The common device view model factory is shared. The sortable device list and the
            // standard operations are per-resolve, so each consumer gets its own list and its own
            // operations object.
            builder.RegisterType<DorroZa.Gui.ViewModels.Common.DeviceViewModelFactory>().As<DorroZa.Gui.ViewModels.Common.IDeviceViewModelFactory>().SingleInstance();
            builder.RegisterType<DorroZa.Gui.ViewModels.Common.SortableDeviceListViewModel>().As<DorroZa.Gui.ViewModels.Common.ISortableDeviceListViewModel>();
            builder.RegisterType<DorroZa.Gui.ViewModels.Common.StandardOperations>().As<DorroZa.Gui.ViewModels.Common.IStandardOperations>();

            // The recent project factory is shared, while the command and status bar view models
            // are per-resolve.
            builder.RegisterType<RecentProjectViewModelFactory>().As<IRecentProjectViewModelFactory>().SingleInstance();
            builder.RegisterType<CommandViewModel>().As<ICommandViewModel>();
            builder.RegisterType<StatusbarViewModel>().As<IStatusbarViewModel>();
            // DeviceContextMenuViewModel is registered under its own class, which is the type the
            // DeviceContextMenu property asks for. As a singleton, every binding to that property
            // shares one menu view model.
            builder.RegisterType<DeviceContextMenuViewModel>().As<DeviceContextMenuViewModel>().SingleInstance();

            // The search, filter and filtering-mode selector view models are per-resolve. Every
            // one of them that takes IFilteringModeService gets the same shared service object.
            builder.RegisterType<SearchViewModel>().As<ISearchViewModel>();
            builder.RegisterType<FilterViewModel>().As<IFilterViewModel>();
            builder.RegisterType<FilteringModeSelectorViewModel>().As<IFilteringModeSelectorViewModel>();
            builder.RegisterType<FilteringModeService>().As<IFilteringModeService>().SingleInstance();

            // The device import dialog factory is shared, and its dialog interface is mapped to a
            // view in the dialog service at the end.
            builder.RegisterType<DorroZa.Gui.ViewModels.Dialogs.DeviceImport.DialogViewModelFactory>().As<DorroZa.Gui.ViewModels.Dialogs.DeviceImport.IDialogViewModelFactory>().SingleInstance();
            // The DeviceAccess view model is registered under its own class and is per-resolve.
            // The factories for its devices and dialogs are shared.
            builder.RegisterType<DorroZa.Gui.ViewModels.Dialogs.DeviceAccess.ViewModel>().As<DorroZa.Gui.ViewModels.Dialogs.DeviceAccess.ViewModel>();
            builder.RegisterType<DorroZa.Gui.ViewModels.Dialogs.DeviceAccess.DeviceViewModelFactory>().As<DorroZa.Gui.ViewModels.Dialogs.DeviceAccess.IDeviceViewModelFactory>().SingleInstance();

            // The configuration manager's file and device factories are shared singletons.
            builder.RegisterType<DorroZa.Gui.ViewModels.Dialogs.ConfigManager.ConfigurationFileFactory>().As<DorroZa.Gui.ViewModels.Dialogs.ConfigManager.IConfigurationFileFactory>().SingleInstance();
            builder.RegisterType<DorroZa.Gui.ViewModels.Dialogs.ConfigManager.DeviceFactory>().As<DorroZa.Gui.ViewModels.Dialogs.ConfigManager.IDeviceFactory>().SingleInstance();

            // The report generation and preview dialog factories are shared. Their dialog
            // interfaces get views in the dialog service below.
            builder.RegisterType<GenerationDialogViewModelFactory>().As<IGenerationDialogViewModelFactory>().SingleInstance();
            builder.RegisterType<PreviewDialogViewModelFactory>().As<IPreviewDialogViewModelFactory>().SingleInstance();

            // Custom stuff
            builder.RegisterType<TabFlashController>().As<TabFlashController>().SingleInstance();
            
            // The report viewer and clipboard service are shared singletons.
            builder.RegisterType<ReportViewer>().As<IReportViewer>().SingleInstance();
            builder.RegisterType<ClipboardService>().As<IClipboardService>().SingleInstance();

            // The crash dump service is shared, as are the Windows domain, zip and mini dump
            // services registered with it.
            builder.RegisterType<DorroZa.Gui.CrashDump.Service>().As<DorroZa.Gui.CrashDump.IService>().SingleInstance();
            builder.RegisterType<WindowsDomainService>().As<IWindowsDomainService>().SingleInstance();
            builder.RegisterType<DorroZa.Gui.CrashDump.ZipService>().As<DorroZa.Gui.CrashDump.IZipService>().SingleInstance();
            builder.RegisterType<MiniDumpService>().As<IMiniDumpService>().SingleInstance();

            // The UDP receiver factory, XML serialization, common graph factory, action manager
            // and hash function are each one shared object.
            builder.RegisterType<UdpReceiverFactory>().As<IUdpReceiverFactory>().SingleInstance();
            builder.RegisterType<XmlSerializationService>().As<IXmlSerializationService>().SingleInstance();
            builder.RegisterType<DorroZa.Common.GraphFactory>().As<DorroZa.Common.IGraphFactory>().SingleInstance();
            builder.RegisterType<ActionManager>().As<IActionManager>().SingleInstance();
            // HashFunction is one shared object for every consumer of IHashFunction.
            builder.RegisterType<HashFunction>().As<IHashFunction>().SingleInstance();

            // The MVVM Light default messenger is passed in as it is, so code that resolves
            // IMessenger and code that uses Messenger.Default share one message bus.
            builder.RegisterInstance(GalaSoft.MvvmLight.Messaging.Messenger.Default).As<GalaSoft.MvvmLight.Messaging.IMessenger>();

            // AssemblyQuery and its factory are both shared singletons, so consumers can take
            // either the query itself or the factory.
            builder.RegisterType<AssemblyQueryFactory>().As<IAssemblyQueryFactory>().SingleInstance();
            builder.RegisterType<AssemblyQuery>().As<IAssemblyQuery>().SingleInstance();

            builder.RegisterType<SharpCompressReaderFactory>().As<ISharpCompressReaderFactory>().SingleInstance();
            builder.RegisterType<ProjectSettingsFactory>().As<IProjectSettingsFactory>().SingleInstance();
            builder.RegisterType<GuidProvider>().As<IGuidProvider>().SingleInstance();
            builder.RegisterType<ShellOperations>().As<IShellOperations>().SingleInstance();
            // TimerFactory, DorroZaHttpClientFactory and ConfigurationBackupParser have no
            // SingleInstance, so each consumer gets its own object. WinPcapService is shared.
            builder.RegisterType<TimerFactory>().As<ITimerFactory>();
            builder.RegisterType<DorroZaHttpClientFactory>().As<IDorroZaHttpClientFactory>();
            builder.RegisterType<ConfigurationBackupParser>().As<IConfigurationBackupParser>();
            builder.RegisterType<WinPcapService>().As<IWinPcapService>().SingleInstance();

            // The runtime environment, temp file system, process starter, serializing worker
            // factory and thread control are shared singletons.
            builder.RegisterType<RuntimeEnvironment>().As<IRuntimeEnvironment>().SingleInstance();
            builder.RegisterType<TempFileSystemService>().As<ITempFileSystemService>().SingleInstance();
            builder.RegisterType<ProcessStarter>().As<IProcessStarter>().SingleInstance();
            builder.RegisterType<SerializingBackgroundWorkerFactory>().As<ISerializingBackgroundWorkerFactory>().SingleInstance();
            builder.RegisterType<ThreadControl>().As<IThreadControl>().SingleInstance();

            // This one shared TimeProvider is also the one handed to the simulator when simulation
            // is switched on.
            builder.RegisterType<TimeProvider>().As<ITimeProvider>().SingleInstance();

            // The IpConfig service is shared. UserInputService and the CsvHelper factory are
            // per-resolve.
            builder.RegisterType<DorroZa.Common.IpConfig.Service>().As<DorroZa.Common.IpConfig.IService>().SingleInstance();
            builder.RegisterType<UserInputService>().As<IUserInputService>();
            builder.RegisterType<CsvHelper.CsvFactory>().As<CsvHelper.ICsvFactory>();

            // ApplicationControl is one shared object for the whole container.
            builder.RegisterType<ApplicationControl>().As<IApplicationControl>().SingleInstance();

            // The CLI configuration is fixed at startup from the command line. Changing the switch
            // later does not affect it.
            builder.RegisterInstance(new DorroZa.Cli.Configuration { 
                EmitCliTrafficToLog = commandLineSwitches.EmitCliTrafficToLog
            }).As<Cli.IConfiguration>();
            // The interpreter factory and the session and context factories after it are
            // per-resolve, so each consumer gets its own factory object.
            builder.RegisterType<InterpreterFactory>().As<IInterpreterFactory>();
            builder.RegisterType<Cli.TaldeVik.Client.SessionFactory>().As<Cli.TaldeVik.Client.ISessionFactory>();
            builder.RegisterType<Cli.Fenbeza.Client.SessionFactory>().As<Cli.Fenbeza.Client.ISessionFactory>();
            builder.RegisterType<Cli.Client.ContextFactory>().As<Cli.Client.IContextFactory>();
            builder.RegisterType<Cli.Client.LowLevel.SessionFactory>().As<Cli.Client.LowLevel.ISessionFactory>();

            // Two interfaces share the simple name IAttachedObjectConstructorsFactory, one from
            // the physical and one from the logical network model namespace. Each registration
            // therefore names its namespace.
            builder.RegisterType<AttachedObjectConstructorsFactoryForPhysicalNetworkNodes>().As<DorroZa.Models.PhysicalNetwork.IAttachedObjectConstructorsFactory>().SingleInstance();
            builder.RegisterType<AttachedObjectConstructorsFactoryForLogicalNetworkNodes>().As<DorroZa.Models.LogicalNetwork.IAttachedObjectConstructorsFactory>().SingleInstance();

            // The physical network model types registered from here on are shared singletons.
            // These are the project, device description, network, adapter and node factories, the
            // connection applicator and the traversal operations.
            builder.RegisterType<ProjectFactory>().As<IProjectFactory>().SingleInstance();
            builder.RegisterType<DorroZa.Models.PhysicalNetwork.DeviceDescriptionFactory>().As<Models.PhysicalNetwork.IDeviceDescriptionFactory>().SingleInstance();
            builder.RegisterType<ConnectionApplicator>().As<Models.PhysicalNetwork.IConnectionApplicator>().SingleInstance();
            builder.RegisterType<DorroZa.Models.PhysicalNetwork.NetworkFactory>().As<Models.PhysicalNetwork.INetworkFactory>().SingleInstance();
            builder.RegisterType<DorroZa.Models.PhysicalNetwork.NetworkAdapterFactory>().As<Models.PhysicalNetwork.INetworkAdapterFactory>().SingleInstance();
            builder.RegisterType<DorroZa.Models.PhysicalNetwork.DorroZaNodeFactory>().As<Models.PhysicalNetwork.IDorroZaNodeFactory>().SingleInstance();

            builder.RegisterType<DorroZa.Models.PhysicalNetwork.AggregatePortConnectionFactory>().As<Models.PhysicalNetwork.IAggregatePortConnectionFactory>().SingleInstance();

            builder.RegisterType<DorroZa.Models.PhysicalNetwork.NetworkTraversalOperations>().As<Models.PhysicalNetwork.INetworkTraversalOperations>().SingleInstance();
            builder.RegisterType<DorroZa.Models.PhysicalNetwork.VendorPortFactory>().As<Models.PhysicalNetwork.IVendorPortFactory>().SingleInstance();
            builder.RegisterType<DorroZa.Models.PhysicalNetwork.OemPortFactory>().As<Models.PhysicalNetwork.IOemPortFactory>().SingleInstance();
            builder.RegisterType<DorroZa.Models.PhysicalNetwork.VendorDeviceNodeFactory>().As<Models.PhysicalNetwork.IVendorDeviceNodeFactory>().SingleInstance();
            builder.RegisterType<DorroZa.Models.PhysicalNetwork.OemDeviceNodeFactory>().As<Models.PhysicalNetwork.IOemDeviceNodeFactory>().SingleInstance();

            // The port connection, unknown device node and connection factories are shared.
            builder.RegisterType<PortConnectionFactory>().As<IPortConnectionFactory>().SingleInstance();
            builder.RegisterType<UnknownDeviceNodeFactory>().As<IUnknownDeviceNodeFactory>().SingleInstance();
            builder.RegisterType<DorroZaConnectionFactory>().As<IDorroZaConnectionFactory>().SingleInstance();
            builder.RegisterType<UnknownDeviceNodeFactory>().As<IUnknownDeviceNodeFactory>().SingleInstance();

            // UnknownPortFactory is a shared singleton, like the other port factories.
            builder.RegisterType<DorroZa.Models.PhysicalNetwork.UnknownPortFactory>().As<Models.PhysicalNetwork.IUnknownPortFactory>().SingleInstance();

            // All five logical network model factories are shared singletons.
            builder.RegisterType<DorroZa.Models.LogicalNetwork.LayerFactory>().As<Models.LogicalNetwork.ILayerFactory>().SingleInstance();
            builder.RegisterType<DorroZa.Models.LogicalNetwork.DeviceNodeFactory>().As<Models.LogicalNetwork.IDeviceNodeFactory>().SingleInstance();
            builder.RegisterType<DorroZa.Models.LogicalNetwork.LayerNodeFactory>().As<Models.LogicalNetwork.ILayerNodeFactory>().SingleInstance();
            builder.RegisterType<DorroZa.Models.LogicalNetwork.ConnectionFactory>().As<Models.LogicalNetwork.IConnectionFactory>().SingleInstance();
            builder.RegisterType<DorroZa.Models.LogicalNetwork.NetworkFactory>().As<Models.LogicalNetwork.INetworkFactory>().SingleInstance();

            // The device reference factory is shared.
            builder.RegisterType<DorroZa.Models.Extensions.DeviceReferenceFactory>().As<DorroZa.Models.Extensions.IDeviceReferenceFactory>().SingleInstance();

            // Each of the eight controllers has one instance for the life of the container,
            // created at its first resolve.
            builder.RegisterType<SnmpTrapController>().As<ISnmpTrapController>().SingleInstance();
            builder.RegisterType<OperationStatusController>().As<IOperationStatusController>().SingleInstance();
            builder.RegisterType<SnmpAutoRefreshController>().As<ISnmpAutoRefreshController>().SingleInstance();
            builder.RegisterType<AutomaticBackupController>().As<IAutomaticBackupController>().SingleInstance();
            builder.RegisterType<LinkController>().As<ILinkController>().SingleInstance();
            builder.RegisterType<SelfLinkController>().As<ISelfLinkController>().SingleInstance();
            builder.RegisterType<AutoDiscoveryController>().As<IAutoDiscoveryController>().SingleInstance();
            builder.RegisterType<BaselineController>().As<IBaselineController>().SingleInstance();

            // The wizard view model factory and both template page workflow factories are shared.
            builder.RegisterType<DorroZa.Gui.Wizard.ViewModelFactory>().As<DorroZa.Gui.Wizard.IViewModelFactory>().SingleInstance();
            builder.RegisterType<DorroZa.Gui.Wizard.ProjectTemplates.NetworkBuilder.PageWorkFlowFactory>().As<DorroZa.Gui.Wizard.ProjectTemplates.NetworkBuilder.IPageWorkFlowFactory>().SingleInstance();
            builder.RegisterType<DorroZa.Gui.Wizard.ProjectTemplates.Export.PageWorkFlowFactory>().As<DorroZa.Gui.Wizard.ProjectTemplates.Export.IPageWorkFlowFactory>().SingleInstance();

            // The diagnostics measurement, event, monitored device, processor and descriptor
            // factories are all shared singletons.
            builder.RegisterType<DorroZa.Diagnostics.MeasurementFactory>().As<DorroZa.Diagnostics.IMeasurementFactory>().SingleInstance();
            builder.RegisterType<DorroZa.Diagnostics.MeasurementEventFactory>().As<DorroZa.Diagnostics.IMeasurementEventFactory>().SingleInstance();
            builder.RegisterType<DorroZa.Diagnostics.MonitoredDeviceFactory>().As<DorroZa.Diagnostics.IMonitoredDeviceFactory>().SingleInstance();
            builder.RegisterType<DorroZa.Diagnostics.Processor.ProcessorFactory>().As<DorroZa.Diagnostics.Processor.IProcessorFactory>().SingleInstance();
            builder.RegisterType<DorroZa.Diagnostics.Descriptors.DeviceDescriptorFactory>().As<DorroZa.Diagnostics.Descriptors.IDeviceDescriptorFactory>().SingleInstance();
            builder.RegisterType<DorroZa.Diagnostics.Descriptors.MeasurementDescriptorFactory>().As<DorroZa.Diagnostics.Descriptors.IMeasurementDescriptorFactory>().SingleInstance();

            // The application services here are shared. Each is created at the first resolve of
            // its interface.
            builder.RegisterType<DorroZa.ApplicationServices.Vlan.Service>().As<DorroZa.ApplicationServices.Vlan.IService>().SingleInstance();
            builder.RegisterType<DorroZa.ApplicationServices.Ports.Ethernet.Service>().As<DorroZa.ApplicationServices.Ports.Ethernet.IService>().SingleInstance();
            builder.RegisterType<DorroZa.ApplicationServices.Ports.Shdsl.Service>().As<DorroZa.ApplicationServices.Ports.Shdsl.IService>().SingleInstance();
            builder.RegisterType<DorroZa.ApplicationServices.Password.Service>().As<DorroZa.ApplicationServices.Password.IService>().SingleInstance();
            builder.RegisterType<DorroZa.ApplicationServices.Cli.Service>().As<DorroZa.ApplicationServices.Cli.IService>().SingleInstance();
            builder.RegisterType<DorroZa.ApplicationServices.Cpu.Service>().As<DorroZa.ApplicationServices.Cpu.IService>().SingleInstance();
            builder.RegisterType<DorroZa.ApplicationServices.Frnt.Service>().As<DorroZa.ApplicationServices.Frnt.IService>().SingleInstance();
            builder.RegisterType<DorroZa.ApplicationServices.Rstp.Service>().As<DorroZa.ApplicationServices.Rstp.IService>().SingleInstance();
            // NetworkWideTaskRunner and RunningCommands are single shared objects, so every
            // consumer sees the same runner and the same running command set.
            builder.RegisterType<DorroZa.ApplicationServices.NetworkWideTaskRunner>().As<DorroZa.ApplicationServices.INetworkWideTaskRunner>().SingleInstance();
            builder.RegisterType<DorroZa.ApplicationServices.FirmwareUpgrade.Service>().As<DorroZa.ApplicationServices.FirmwareUpgrade.IService>().SingleInstance();
            builder.RegisterType<DorroZa.ApplicationServices.RunningCommands>().As<DorroZa.ApplicationServices.IRunningCommands>().SingleInstance();
            builder.RegisterType<DorroZa.ApplicationServices.Snmp.Service>().As<DorroZa.ApplicationServices.Snmp.IService>().SingleInstance();
            builder.RegisterType<DorroZa.ApplicationServices.Backup.Service>().As<DorroZa.ApplicationServices.Backup.IService>().SingleInstance();
            // StatusReporter is one shared object for every consumer of IStatusReporter.
            builder.RegisterType<StatusReporter>().As<IStatusReporter>().SingleInstance();
            builder.RegisterType<DorroZa.ApplicationServices.Security.Vulnerabilities.Service>().As<DorroZa.ApplicationServices.Security.Vulnerabilities.IService>().SingleInstance();
            builder.RegisterType<DorroZa.ApplicationServices.Security.MacFilters.Service>().As<DorroZa.ApplicationServices.Security.MacFilters.IService>().SingleInstance();
            builder.RegisterType<DorroZa.ApplicationServices.Security.Routing.Service>().As<DorroZa.ApplicationServices.Security.Routing.IService>().SingleInstance();
            builder.RegisterType<DorroZa.ApplicationServices.Security.PortAccess.Service>().As<DorroZa.ApplicationServices.Security.PortAccess.IService>().SingleInstance();
            builder.RegisterType<DorroZa.ApplicationServices.BasicSetup.Service>().As<DorroZa.ApplicationServices.BasicSetup.IService>().SingleInstance();
            builder.RegisterType<DorroZa.ApplicationServices.Discovery.Service>().As<DorroZa.ApplicationServices.Discovery.IService>().SingleInstance();
            // DevicePainter is shared, as are the syslog service and its serializer that follow.
            builder.RegisterType<DevicePainter>().As<IDevicePainter>().SingleInstance();
            builder.RegisterType<DorroZa.ApplicationServices.Syslog.Service>().As<DorroZa.ApplicationServices.Syslog.IService>().SingleInstance();
            builder.RegisterType<DorroZa.ApplicationServices.Syslog.Persistence.SyslogSerializer>().As<DorroZa.ApplicationServices.Syslog.Persistence.ISyslogSerializer>().SingleInstance();

            // The power LED blink service and the system web browser are shared singletons.
            builder.RegisterType<PowerLedBlinkService>().As<IPowerLedBlinkService>().SingleInstance();
            builder.RegisterType<SystemWebBrowser>().As<ISystemWebBrowser>().SingleInstance();
            builder.RegisterType<DorroZa.ApplicationServices.DeviceNodeParameterMapper>().As< IDeviceNodeParameterMapper>();
            builder.RegisterType<DorroZa.ApplicationServices.UserDefinedCommands>().As<DorroZa.ApplicationServices.IUserDefinedCommands>().SingleInstance();
            builder.RegisterType<DorroZa.ApplicationServices.Shortcut.Service>().As<DorroZa.ApplicationServices.Shortcut.IService>().SingleInstance();
            builder.RegisterType<DorroZa.ApplicationServices.ProjectTemplates.Export.Service>().As<DorroZa.ApplicationServices.ProjectTemplates.Export.IService>().SingleInstance();
            // TopologyScreenShotSource is per-resolve, unlike the shared application services
            // around it.
            builder.RegisterType<TopologyScreenShotSource>().As<ITopologyScreenShotSource>();
            // The network builder service and its verification, actuator, matching, address
            // resetter, preparation and instruction services are all shared.
            builder.RegisterType<DorroZa.ApplicationServices.ProjectTemplates.NetworkBuilder.Service>().As<DorroZa.ApplicationServices.ProjectTemplates.NetworkBuilder.IService>().SingleInstance();
            builder.RegisterType<DorroZa.ApplicationServices.ProjectTemplates.NetworkBuilder.VerificationService>().As<DorroZa.ApplicationServices.ProjectTemplates.NetworkBuilder.IVerificationService>().SingleInstance();
            builder.RegisterType<DorroZa.ApplicationServices.ProjectTemplates.NetworkBuilder.Internal.ActuatorService>().As<DorroZa.ApplicationServices.ProjectTemplates.NetworkBuilder.Internal.IActuatorService>().SingleInstance();
            builder.RegisterType<DorroZa.ApplicationServices.ProjectTemplates.NetworkBuilder.Internal.MatchingService>().As<DorroZa.ApplicationServices.ProjectTemplates.NetworkBuilder.Internal.IMatchingService>().SingleInstance();
            builder.RegisterType<DorroZa.ApplicationServices.ProjectTemplates.NetworkBuilder.Internal.AddressResetterService>().As<DorroZa.ApplicationServices.ProjectTemplates.NetworkBuilder.Internal.IAddressResetterService>().SingleInstance();
            builder.RegisterType<DorroZa.ApplicationServices.ProjectTemplates.NetworkBuilder.Internal.PreparationService>().As<DorroZa.ApplicationServices.ProjectTemplates.NetworkBuilder.Internal.IPreparationService>().SingleInstance();
            builder.RegisterType<DorroZa.ApplicationServices.ProjectTemplates.NetworkBuilder.Internal.InstructionService>().As<DorroZa.ApplicationServices.ProjectTemplates.NetworkBuilder.Internal.IInstructionService>().SingleInstance();

            // Command running goes through the buffered service wherever ICommandRunnerService is
            // asked for.
            builder.RegisterType<BufferedService>().As<DorroZa.Common.ICommandRunnerService>().SingleInstance();
            // GlobalState is one shared object, so every consumer of IGlobalState sees the same
            // state.
            builder.RegisterType<GlobalState>().As<DorroZa.ApplicationServices.IGlobalState>().SingleInstance();
            // The application metadata service is shared.
            builder.RegisterType<ApplicationMetaDataService>().As<IApplicationMetaDataService>().SingleInstance();

            // The differ, device and project attachments and general settings are shared
            // singletons.
            builder.RegisterType<DorroZa.ApplicationServices.Differ>().As<IDiffer>().SingleInstance();
            builder.RegisterType<DorroZa.ApplicationServices.DeviceAttachments>().As<DorroZa.ApplicationServices.IDeviceAttachments>().SingleInstance();
            builder.RegisterType<DorroZa.ApplicationServices.ProjectAttachments>().As<DorroZa.ApplicationServices.IProjectAttachments>().SingleInstance();
            builder.RegisterType<DorroZa.ApplicationServices.GeneralSettings>().As<DorroZa.ApplicationServices.IGeneralSettings>().SingleInstance();
            // DeviceSearchEngine has no SingleInstance, so each consumer gets its own search
            // engine.
            builder.RegisterType<DorroZa.ApplicationServices.DeviceSearchEngine>().As<IDeviceSearchEngine>();
            builder.RegisterType<DorroZa.ApplicationServices.SelectionService>().As<ISelectionService>().SingleInstance();

            // AlarmsSerializer is per-resolve, while the event appender factory and the alarm
            // service are shared.
            builder.RegisterType<AlarmsSerializer>().As<IAlarmsSerializer>();
            builder.RegisterType<EventAppenderFactory>().As<IEventAppenderFactory>().SingleInstance();
            // This alarm service singleton is also what IAlarmRepository resolves to, through the
            // lambda registration that follows.
            builder.RegisterType<AlarmService>().As<IAlarmService>().SingleInstance();
            // The alarm repository is the same object as the alarm service singleton, seen through
            // a second interface. The "as" cast gives null, not an exception, if the service does
            // not implement IAlarmRepository.
            builder.Register(ctx => ctx.Resolve<IAlarmService>() as IAlarmRepository).As<IAlarmRepository>();
            // The temperature and SNR services are per-resolve.
            builder.RegisterType<TemperatureService>().As<ITemperatureService>();
            builder.RegisterType<SnrService>().As<ISnrService>();

            // The trap database and the alarm device factory are shared singletons.
            builder.RegisterType<DorroZa.ApplicationServices.Traps.TrapDatabase>().As<DorroZa.ApplicationServices.Traps.ITrapDatabase>().SingleInstance();
            builder.RegisterType<DorroZa.ApplicationServices.Alarms.DeviceFactory>().As<DorroZa.ApplicationServices.Alarms.IDeviceFactory>().SingleInstance();

            // The clipart service and the image file loader are shared.
            builder.RegisterType<DorroZa.ApplicationServices.Clipart.Service>().As<DorroZa.ApplicationServices.Clipart.IService>().SingleInstance();
            builder.RegisterType<ImageFileLoader>().As<IImageFileLoader>().SingleInstance();

            // This singleton is the reports service the constructor resolves after the build to
            // fill the report registry.
            builder.RegisterType<DorroZa.ApplicationServices.Reports.Service>().As<DorroZa.ApplicationServices.Reports.IService>().SingleInstance();
            // LinkMonitor is one shared object for every consumer of ILinkMonitor.
            builder.RegisterType<DorroZa.ApplicationServices.Links.LinkMonitor>().As<DorroZa.ApplicationServices.Links.ILinkMonitor>().SingleInstance();
            builder.RegisterType<DorroZa.ApplicationServices.DeviceNodeParameterMapper>().As<IDeviceNodeParameterMapper>();
            builder.RegisterType<DorroZa.ApplicationServices.UserDefinedCommands>().As<DorroZa.ApplicationServices.IUserDefinedCommands>().SingleInstance();

            // The firmware optimizer, backup, local interface selection, trap parser and OUI
            // database are shared singletons.
            builder.RegisterType<DorroZa.Services.TaldeVik.FirmwareOptimizer.Service>().As<DorroZa.Services.TaldeVik.FirmwareOptimizer.IService>().SingleInstance();
            builder.RegisterType<DorroZa.Services.Backup.Service>().As<DorroZa.Services.Backup.IService>().SingleInstance();
            builder.RegisterType<DorroZa.Services.LocalInterfaceSelection>().As<DorroZa.Services.ILocalInterfaceSelection>().SingleInstance();
            builder.RegisterType<DorroZa.Services.SnmpTrapParser>().As<DorroZa.Services.ISnmpTrapParser>().SingleInstance();
            // CsvIo is per-resolve, while its stream factory is shared.
            builder.RegisterType<DorroZa.Services.CsvIo>().As<DorroZa.Services.ICsvIo>();
            builder.RegisterType<DorroZa.Services.CsvIoStreamFactory>().As<DorroZa.Services.ICsvIoStreamFactory>().SingleInstance();
            builder.RegisterType<DorroZa.Services.FirmwareUpgradeTimeoutValues>().As<DorroZa.Services.IFirmwareUpgradeTimeoutValues>().SingleInstance();
            builder.RegisterType<DorroZa.Services.FilePathTransformer>().As<DorroZa.Services.IFilePathTransformer>().SingleInstance();
            builder.RegisterType<DorroZa.Services.OuiDatabase>().As<DorroZa.Services.IOuiDatabase>().SingleInstance();
            // PasswordEvaluator is per-resolve, and the scheduling engine after it is shared.
            builder.RegisterType<DorroZa.Services.PasswordEvaluator>().As<DorroZa.Services.IPasswordEvaluator>();
            builder.RegisterType<DorroZa.Services.Scheduling.Engine>().As<DorroZa.Services.Scheduling.IEngine>().SingleInstance();
            // When simulation is on, the registration of IDeviceScanner inside the simulation
            // branch comes later. Autofac hands out the last registration by default, so the
            // simulator's scanner wins.
            builder.RegisterType<DorroZa.Services.DeviceScanner>().As<DorroZa.Services.IDeviceScanner>().SingleInstance();
            // ZeroconfResolver is shared in both modes.
            builder.RegisterType<DorroZa.Services.Discovery.SdMdns.ZeroconfResolver>().As<DorroZa.Services.Discovery.SdMdns.IZeroconfResolver>().SingleInstance();

            // ProjectService is shared. The project zip service, parser manager and upgrade
            // manager are per-resolve. The migration service and the template services are shared.
            builder.RegisterType<DorroZa.DataAccess.Projects.Service.ProjectService>().As<DorroZa.DataAccess.Projects.Service.IProjectService>().SingleInstance();
            builder.RegisterType<DorroZa.DataAccess.Projects.Service.ZipService>().As<DorroZa.DataAccess.Projects.Service.IZipService>();
            builder.RegisterType<DorroZa.DataAccess.Projects.Service.ParserManager>().As<DorroZa.DataAccess.Projects.Service.IParserManager>();
            builder.RegisterType<DorroZa.DataAccess.Projects.Service.UpgradeManager>().As<DorroZa.DataAccess.Projects.Service.IUpgradeManager>();
            builder.RegisterType<DorroZa.DataAccess.Projects.Service.MigrationService>().As<DorroZa.DataAccess.Projects.Service.IMigrationService>().SingleInstance();
            builder.RegisterType<DorroZa.DataAccess.ProjectTemplates.Service>().As<DorroZa.DataAccess.ProjectTemplates.IService>().SingleInstance();
            builder.RegisterType<DorroZa.DataAccess.ProjectTemplates.IoService>().As<DorroZa.DataAccess.ProjectTemplates.IIoService>().SingleInstance();
            builder.RegisterType<DorroZa.DataAccess.ProjectTemplates.PasswordProtectionService>().As<DorroZa.DataAccess.ProjectTemplates.IPasswordProtectionService>().SingleInstance();

            // EngineServices for reports is per-resolve.
            builder.RegisterType<DorroZa.Reports.Common.EngineServices>().As<DorroZa.Reports.Common.IEngineServices>();
            // SimulatorExporter is registered in both modes, outside the simulation switch.
            builder.RegisterType<DorroZa.Simulator.SimulatorExporter>().As<DorroZa.Simulator.ISimulatorExporter>().SingleInstance();

            // The simulation switch replaces everything that talks to real devices, the network or
            // the host with parts supplied by one simulator instance. The rest of the
            // registrations are the same in both modes.
            if (commandLineSwitches.RunSimulation)
            {
                // A single simulator instance serves both ISimulatorApplication and
                // ISimulatorServices. It is built from the initial simulation file, the vendor and
                // the time provider.
                builder.Register(ctx => new SimulatorApplication(
                    commandLineSwitches.InitialSimulationFile, 
                    ctx.Resolve<IVendor>(),
                    ctx.Resolve<ITimeProvider>())
                ).As<Simulator.ISimulatorApplication>().As<ISimulatorServices>().SingleInstance();

                // Each of these services is read from the simulator's property at resolve time.
                // They carry no lifetime of their own, so whether two resolves share an object
                // depends on what the simulator returns.
                builder.Register(ctx => ctx.Resolve<ISimulatorServices>().DeviceScanner).As<DorroZa.Services.IDeviceScanner>();
                // The simulator is built on the first resolve of ISimulatorApplication,
                // ISimulatorServices or any interface mapped to it, not while these registrations
                // run. The switches object is captured, so its InitialSimulationFile is read at
                // that first resolve.
                builder.Register(ctx => ctx.Resolve<ISimulatorServices>().DeviceQuery).As<DorroZa.Services.IDeviceQuery>();
                builder.Register(ctx => ctx.Resolve<ISimulatorServices>().ArpClient).As<DorroZa.Services.IArpClient>();
                builder.Register(ctx => ctx.Resolve<ISimulatorServices>().PingClient).As<DorroZa.Services.IPingClient>();
                builder.Register(ctx => ctx.Resolve<ISimulatorServices>().LocalInterface ).As<DorroZa.Common.ILocalInterface>();
                builder.Register(ctx => ctx.Resolve<ISimulatorServices>().TaldeVik4XFirmwareService).As<DorroZa.Services.TaldeVik.ITaldeVik4XFirmwareService>();
                builder.Register(ctx => ctx.Resolve<ISimulatorServices>().TaldeVik5XFirmwareService).As<DorroZa.Services.TaldeVik.ITaldeVik5XFirmwareService>();
                builder.Register(ctx => ctx.Resolve<ISimulatorServices>().LldpListener).As<DorroZa.Services.ILldpListener>();
                builder.Register(ctx => ctx.Resolve<ISimulatorServices>().SnmpClientFactory).As<DorroZa.Services.ISnmpClientFactory>();
                builder.Register(ctx => ctx.Resolve<ISimulatorServices>().SnmpTrapHost).As<DorroZa.Services.ISnmpTrapHost>();
                builder.Register(ctx => ctx.Resolve<ISimulatorServices>().HighLevelSnmpClient).As<DorroZa.Services.IHighLevelSnmpClient>();
                builder.Register(ctx => ctx.Resolve<ISimulatorServices>().DorroZaHttpSessionFactory).As<DorroZa.Services.IDorroZaHttpSessionFactory>();
                builder.Register(ctx => ctx.Resolve<ISimulatorServices>().ConfigService).As<DorroZa.Services.Config.IService>();
                // The simulator exposes one config service for all device families. These casts
                // throw InvalidCastException at resolve time if it does not implement the
                // requested interface.
                builder.Register(ctx => (DorroZa.Services.Talrono.IConfigService)ctx.Resolve<ISimulatorServices>().ConfigService).As<DorroZa.Services.Talrono.IConfigService>();
                builder.Register(ctx => (DorroZa.Services.TaldeVik.ITaldeVik4XConfigService)ctx.Resolve<ISimulatorServices>().ConfigService).As<DorroZa.Services.TaldeVik.ITaldeVik4XConfigService>();
                builder.Register(ctx => (DorroZa.Services.TaldeVik.ITaldeVik5XConfigService)ctx.Resolve<ISimulatorServices>().ConfigService).As<DorroZa.Services.TaldeVik.ITaldeVik5XConfigService>();
                // DeviceTechSupport and the family services below each come straight from a
                // simulator property at resolve time.
                builder.Register(ctx => ctx.Resolve<ISimulatorServices>().DeviceTechSupport).As<DorroZa.Services.IDeviceTechSupport>();
                builder.Register(ctx => ctx.Resolve<ISimulatorServices>().VlanService).As<DorroZa.Services.TaldeVik.Vlan.IVlanService>();
                builder.Register(ctx => ctx.Resolve<ISimulatorServices>().FrntService).As<DorroZa.Services.TaldeVik.Frnt.IFrntService>();
                builder.Register(ctx => ctx.Resolve<ISimulatorServices>().SnmpService).As<DorroZa.Services.TaldeVik.Snmp.ISnmpService>();
                builder.Register(ctx => ctx.Resolve<ISimulatorServices>().StpService).As<DorroZa.Services.TaldeVik.Stp.IService>();
                builder.Register(ctx => ctx.Resolve<ISimulatorServices>().EthService).As<DorroZa.Services.TaldeVik.Eth.IService>();
                builder.Register(ctx => ctx.Resolve<ISimulatorServices>().ShdslService).As<DorroZa.Services.TaldeVik.Shdsl.IService>();
                // ILinkBreakerOrchestrator is registered only in this branch, so outside
                // simulation it cannot be resolved.
                builder.Register(ctx => ctx.Resolve<ISimulatorServices>().LinkBreakerOrchestrator).As<Simulator.ILinkBreakerOrchestrator>();
                builder.Register(ctx => ctx.Resolve<ISimulatorServices>().SysService).As<DorroZa.Services.TaldeVik.Sys.ISysService>();
                builder.Register(ctx => ctx.Resolve<ISimulatorServices>().FirmwareDatabase).As<DorroZa.Services.IFirmwareDatabase>();
                builder.Register(ctx => ctx.Resolve<ISimulatorServices>().ScanningService).As<DorroZa.Services.TaldeVik.Fdb.IScanningService>();
                builder.Register(ctx => ctx.Resolve<ISimulatorServices>().PortAccess8021XService).As<DorroZa.Services.TaldeVik.Security.PortAccess8021x.IService>();
                builder.Register(ctx => ctx.Resolve<ISimulatorServices>().MacFilterApplicationService).As<DorroZa.Services.TaldeVik.Security.MacFilter.IService>();
                builder.Register(ctx => ctx.Resolve<ISimulatorServices>().PortsService).As<DorroZa.Services.TaldeVik.IPortsService>();
                builder.Register(ctx => ctx.Resolve<ISimulatorServices>().CpuLimitService).As<DorroZa.Services.TaldeVik.CPU.ICpuLimitService>();
                builder.Register(ctx => ctx.Resolve<ISimulatorServices>().ManagementScanner).As<DorroZa.Services.TaldeVik.Security.Hardening.Management.IScannerService>();
                builder.Register(ctx => ctx.Resolve<ISimulatorServices>().ProtocolDisabler).As<DorroZa.Services.TaldeVik.Security.IProtocolDisabler>();
                builder.Register(ctx => ctx.Resolve<ISimulatorServices>().AdminPasswordSetter).As<DorroZa.Services.TaldeVik.Security.IAdminPasswordSetter>();
                builder.Register(ctx => ctx.Resolve<ISimulatorServices>().RouterDeviceService).As<DorroZa.Services.TaldeVik.Security.Hardening.Routing.IRouterDeviceService>();
                // This is the SD-mDNS IDeviceScanner. It is a different interface from
                // DorroZa.Services.IDeviceScanner, which is mapped near the top of this list.
                builder.Register(ctx => ctx.Resolve<ISimulatorServices>().SdMdnsDeviceScanner).As<DorroZa.Services.Discovery.SdMdns.IDeviceScanner>();
                builder.Register(ctx => ctx.Resolve<ISimulatorServices>().InterpreterService).As<DorroZa.Services.Cli.IInterpreterService>();
                builder.Register(ctx => ctx.Resolve<ISimulatorServices>().InterpreterFactory).As<DorroZa.Cli.IInterpreterFactory>();
                builder.Register(ctx => ctx.Resolve<ISimulatorServices>().SyslogServer).As<DorroZa.Syslog.IServer>();
                // In simulation the diagnostics engine and the syslog server come from the
                // simulator. Outside it they are real types registered as shared singletons.
                builder.Register(ctx => ctx.Resolve<ISimulatorServices>().DiagnosticsEngine).As<DorroZa.Diagnostics.IEngine>();
                builder.Register(ctx => ctx.Resolve<ISimulatorServices>().ScriptExecuter).As<DorroZa.Services.Cli.IScriptExecuter>();
                builder.Register(ctx => ctx.Resolve<ISimulatorServices>().TalronoAddressService).As<DorroZa.Services.Talrono.IAddressService>();
                builder.Register(ctx => ctx.Resolve<ISimulatorServices>().TalronoFirmwareService).As<DorroZa.Services.Talrono.IFirmwareService>();
                // The Talrono address and firmware services and the Fenbeza basic setup service
                // also come from the simulator here.
                builder.Register(ctx => ctx.Resolve<ISimulatorServices>().FenbezaBasicSetupService).As<DorroZa.Services.Fenbeza.IBasicSetupService>();

                // The simulator bottom tab and its connection factory exist only in simulation
                // mode. Anything that needs them cannot be resolved when running against real
                // devices.
                builder.RegisterType<DorroZa.Gui.ViewModels.BottomTabs.Simulator.ViewModel>().As<DorroZa.Gui.ViewModels.BottomTabs.Simulator.IViewModel>().SingleInstance();
                builder.RegisterType<DorroZa.Gui.ViewModels.BottomTabs.Simulator.PhysicalConnectionFactory>().As<DorroZa.Gui.ViewModels.BottomTabs.Simulator.IPhysicalConnectionFactory>().SingleInstance();
            }
            else
            {
                // Outside simulation, most interfaces the simulator would supply get a real
                // implementation here. Most are shared singletons. The high-level SNMP client, the
                // HTTP session factory, tech support and several per-family services are
                // per-resolve.
                builder.RegisterType<DorroZa.Diagnostics.Engine >().As<DorroZa.Diagnostics.IEngine>().SingleInstance();

                builder.RegisterType<DorroZa.Syslog.Server>().As<DorroZa.Syslog.IServer>().SingleInstance();
                // MessageParser is registered only in this branch, so in simulation nothing
                // registers IMessageParser.
                builder.RegisterType<MessageParser>().As<IMessageParser>().SingleInstance();

                // LocalInterface is one shared object here. In simulation it comes from the
                // simulator.
                builder.RegisterType<DorroZa.Common.LocalInterface>().As<DorroZa.Common.ILocalInterface>().SingleInstance();
                builder.RegisterType<DorroZa.Services.DeviceScanner>().As<DorroZa.Services.IDeviceScanner>().SingleInstance();
                builder.RegisterType<DorroZa.Services.DeviceQuery>().As<DorroZa.Services.IDeviceQuery>().SingleInstance();
                builder.RegisterType<DorroZa.Services.ArpClient>().As<DorroZa.Services.IArpClient>().SingleInstance();
                builder.RegisterType<DorroZa.Services.PingClient>().As<DorroZa.Services.IPingClient>().SingleInstance();
                builder.RegisterType<DorroZa.Services.LldpListener>().As<DorroZa.Services.ILldpListener>().SingleInstance();
                builder.RegisterType<DorroZa.Services.SnmpClientFactory>().As<DorroZa.Services.ISnmpClientFactory>().SingleInstance();
                // The high-level SNMP client, HTTP session factory, tech support and the VLAN,
                // Frnt, SNMP, Sys, STP and Eth services have no SingleInstance, so each consumer
                // gets its own object.
                builder.RegisterType<DorroZa.Services.HighLevelSnmpClient>().As<DorroZa.Services.IHighLevelSnmpClient>();
                builder.RegisterType<DorroZa.Services.DorroZaHttpSessionFactory>().As<DorroZa.Services.IDorroZaHttpSessionFactory>();
                builder.RegisterType<DorroZa.Services.DeviceTechSupport>().As<DorroZa.Services.IDeviceTechSupport>();
                builder.RegisterType<DorroZa.Services.TaldeVik.Vlan.VlanService>().As<DorroZa.Services.TaldeVik.Vlan.IVlanService>();
                builder.RegisterType<DorroZa.Services.TaldeVik.Frnt.FrntService>().As<DorroZa.Services.TaldeVik.Frnt.IFrntService>();
                builder.RegisterType<DorroZa.Services.TaldeVik.Snmp.SnmpService>().As<DorroZa.Services.TaldeVik.Snmp.ISnmpService>();
                builder.RegisterType<DorroZa.Services.TaldeVik.Sys.SysService>().As<DorroZa.Services.TaldeVik.Sys.ISysService>();
                builder.RegisterType<DorroZa.Services.TaldeVik.Stp.Service>().As<DorroZa.Services.TaldeVik.Stp.IService>();
                builder.RegisterType<DorroZa.Services.TaldeVik.Eth.Service>().As<DorroZa.Services.TaldeVik.Eth.IService>();
                // The general config service, the Talrono config service and the two TaldeVik
                // config services are four separate shared singletons here. In simulation all four
                // resolve from one simulator property.
                builder.RegisterType<DorroZa.Services.Config.Service>().As<DorroZa.Services.Config.IService>().SingleInstance();
                builder.RegisterType<DorroZa.Services.TaldeVik.Shdsl.Service>().As<DorroZa.Services.TaldeVik.Shdsl.IService>();
                // The firmware database is shared, while the Shdsl service before it and the FDB
                // scanning service after it are per-resolve.
                builder.RegisterType<DorroZa.Services.FirmwareDatabase>().As<DorroZa.Services.IFirmwareDatabase>().SingleInstance();
                builder.RegisterType<DorroZa.Services.TaldeVik.Fdb.ScanningService>().As<DorroZa.Services.TaldeVik.Fdb.IScanningService>();
                builder.RegisterType<DorroZa.Services.TaldeVik.Security.PortAccess8021x.Service>().As<DorroZa.Services.TaldeVik.Security.PortAccess8021x.IService>().SingleInstance();
                builder.RegisterType<DorroZa.Services.TaldeVik.Security.MacFilter.Service>().As<DorroZa.Services.TaldeVik.Security.MacFilter.IService>().SingleInstance();
                builder.RegisterType<DorroZa.Services.TaldeVik.CPU.CpuLimitService>().As<DorroZa.Services.TaldeVik.CPU.ICpuLimitService>();
                builder.RegisterType<DorroZa.Services.TaldeVik.Security.Hardening.Management.ScannerService>().As<DorroZa.Services.TaldeVik.Security.Hardening.Management.IScannerService>().SingleInstance();
                builder.RegisterType<DorroZa.Services.TaldeVik.Security.ProtocolDisabler>().As<DorroZa.Services.TaldeVik.Security.IProtocolDisabler>().SingleInstance();
                builder.RegisterType<DorroZa.Services.TaldeVik.Security.AdminPasswordSetter>().As<DorroZa.Services.TaldeVik.Security.IAdminPasswordSetter>().SingleInstance();
                builder.RegisterType<DorroZa.Services.TaldeVik.Security.Hardening.Routing.RouterDeviceService>().As<DorroZa.Services.TaldeVik.Security.Hardening.Routing.IRouterDeviceService>().SingleInstance();
                builder.RegisterType<DorroZa.Services.Discovery.SdMdns.DeviceScanner>().As<DorroZa.Services.Discovery.SdMdns.IDeviceScanner>().SingleInstance();
                builder.RegisterType<DorroZa.Services.Cli.ScriptExecuter>().As<DorroZa.Services.Cli.IScriptExecuter>().SingleInstance();
                // IWebService is registered only in this branch. The simulation branch has no
                // registration for it, so resolving it there fails.
                builder.RegisterType<DorroZa.Services.Talrono.WebService>().As<DorroZa.Services.Talrono.IWebService>().SingleInstance();
                builder.RegisterType<DorroZa.Services.Talrono.ConfigService>().As<DorroZa.Services.Talrono.IConfigService>().SingleInstance();
                builder.RegisterType<DorroZa.Services.Talrono.AddressService>().As<DorroZa.Services.Talrono.IAddressService>().SingleInstance();
                builder.RegisterType<DorroZa.Services.Talrono.FirmwareService>().As<DorroZa.Services.Talrono.IFirmwareService>().SingleInstance();
                // The ports service and the four TaldeVik firmware and config services are shared
                // singletons.
                builder.RegisterType<DorroZa.Services.TaldeVik.PortsService>().As<DorroZa.Services.TaldeVik.IPortsService>().SingleInstance();
                builder.RegisterType<DorroZa.Services.TaldeVik.TaldeVik4XFirmwareService>().As<DorroZa.Services.TaldeVik.ITaldeVik4XFirmwareService>().SingleInstance();
                builder.RegisterType<DorroZa.Services.TaldeVik.TaldeVik5XFirmwareService>().As<DorroZa.Services.TaldeVik.ITaldeVik5XFirmwareService>().SingleInstance();
                builder.RegisterType<DorroZa.Services.TaldeVik.TaldeVik4XConfigService>().As<DorroZa.Services.TaldeVik.ITaldeVik4XConfigService>().SingleInstance();
                builder.RegisterType<DorroZa.Services.TaldeVik.TaldeVik5XConfigService>().As<DorroZa.Services.TaldeVik.ITaldeVik5XConfigService>().SingleInstance();
                // The Fenbeza basic setup service is shared. In simulation the simulator supplies
                // it.
                builder.RegisterType<DorroZa.Services.Fenbeza.BasicSetupService>().As<DorroZa.Services.Fenbeza.IBasicSetupService>().SingleInstance();

                // This checks once, at startup, whether the Windows SNMPTRAP service exists and is
                // in any state other than Stopped. A later start or stop of that service is not
                // noticed until the application restarts.
                bool isSnmpTrapServiceAvailable = ServiceController.GetServices().Any(s => s.ServiceName.Equals("SNMPTRAP", StringComparison.OrdinalIgnoreCase) && s.Status != ServiceControllerStatus.Stopped);

                // If the Windows trap service is active, traps are taken from it. Otherwise the
                // application receives them with its own UDP server.
                if (isSnmpTrapServiceAvailable)
                    builder.RegisterType<DorroZa.Services.WindowsBasedSnmpTrapHost>().As<DorroZa.Services.ISnmpTrapHost>().SingleInstance();
                else
                    builder.RegisterType<DorroZa.Services.UdpServerBasedSnmpTrapHost>().As<DorroZa.Services.ISnmpTrapHost>().SingleInstance();

                // The interpreter service is shared here. In simulation it comes from the
                // simulator.
                builder.RegisterType<DorroZa.Services.Cli.InterpreterService>().As<DorroZa.Services.Cli.IInterpreterService>().SingleInstance();
            }

            // The command factories are registered after the mode switch, so they are the same in
            // both modes, and each one is a shared singleton.
            builder.RegisterType<CliScriptCommandFactory>().As<Commands.ICliScriptCommandFactory>().SingleInstance();
            builder.RegisterType<UpdateConnectionsCommandFactory>().As<IUpdateConnectionsCommandFactory>().SingleInstance();
            builder.RegisterType<GetPortsCommandFactory>().As<Commands.IGetPortsCommandFactory>().SingleInstance();
            builder.RegisterType<GetConnectionCommandFactory>().As<IGetConnectionCommandFactory>().SingleInstance();
            builder.RegisterType<FirmwareUpgradeViaFtpCommandFactory>().As<Commands.TaldeVik.IFirmwareUpgradeViaFtpCommandFactory>().SingleInstance();
            builder.RegisterType<DorroZa.Commands.TaldeVik.FirmwareUpgradeViaHttpCommandFactory>().As<DorroZa.Commands.TaldeVik.IFirmwareUpgradeViaHttpCommandFactory>().SingleInstance();
            // Two classes share the simple name FirmwareUpgradeViaHttpCommandFactory, one per
            // device family namespace, so both are written in full.
            builder.RegisterType<DorroZa.Commands.Talrono.FirmwareUpgradeViaHttpCommandFactory>().As<DorroZa.Commands.Talrono.IFirmwareUpgradeViaHttpCommandFactory>().SingleInstance();
            builder.RegisterType<GetCommunicationDetailsCommandFactory>().As<Commands.IGetCommunicationDetailsCommandFactory>().SingleInstance();
            builder.RegisterType<BackupCommandFactory>().As<Commands.IBackupCommandFactory>().SingleInstance();
            builder.RegisterType<RestoreCommandFactory>().As<Commands.IRestoreCommandFactory>().SingleInstance();
            builder.RegisterType<UpdateDetailsCommandFactory>().As<Commands.IUpdateDetailsCommandFactory>().SingleInstance();
            builder.RegisterType<DeleteConfigurationCommandFactory>().As<Commands.IDeleteConfigurationCommandFactory>().SingleInstance();
            builder.RegisterType<EditCommandFactory>().As<Commands.IEditCommandFactory>().SingleInstance();
            builder.RegisterType<GetRunningConfigurationCommandFactory>().As<Commands.IGetRunningConfigurationCommandFactory>().SingleInstance();
            builder.RegisterType<IpConfigGetDetailsCommandFactory>().As<Commands.IIpConfigGetDetailsCommandFactory>().SingleInstance();
            builder.RegisterType<SetAdminPasswordCommandFactory>().As<Commands.ISetAdminPasswordCommandFactory>().SingleInstance();

            // There is one BasicSetupCommandFactory for each device family namespace, and all
            // three are shared.
            builder.RegisterType<Commands.TaldeVik.BasicSetupCommandFactory>().As<Commands.TaldeVik.IBasicSetupCommandFactory>().SingleInstance();
            builder.RegisterType<Commands.Talrono.BasicSetupCommandFactory>().As<Commands.Talrono.IBasicSetupCommandFactory>().SingleInstance();
            builder.RegisterType<Commands.Fenbeza.BasicSetupCommandFactory>().As<Commands.Fenbeza.IBasicSetupCommandFactory>().SingleInstance();
            builder.RegisterType<UpdateArchitectureCommandFactory>().As<Commands.IUpdateArchitectureCommandFactory>().SingleInstance();

            // The dialog view model factories are shared singletons. The dialog interface of each
            // DialogViewModelFactory here is mapped to a view in the dialog service below.
            builder.RegisterType<DorroZa.Gui.ViewModels.Dialogs.AddConnection.DialogViewModelFactory>().As<DorroZa.Gui.ViewModels.Dialogs.AddConnection.IDialogViewModelFactory>().SingleInstance();
            builder.RegisterType<DorroZa.Gui.ViewModels.Dialogs.Diff.DialogViewModelFactory>().As<DorroZa.Gui.ViewModels.Dialogs.Diff.IDialogViewModelFactory>().SingleInstance();
            builder.RegisterType<DorroZa.Gui.ViewModels.Dialogs.ConfigManager.DialogViewModelFactory>().As<DorroZa.Gui.ViewModels.Dialogs.ConfigManager.IDialogViewModelFactory>().SingleInstance();
            builder.RegisterType<DorroZa.Gui.ViewModels.Dialogs.About.DialogViewModelFactory>().As<DorroZa.Gui.ViewModels.Dialogs.About.IDialogViewModelFactory>().SingleInstance();
            builder.RegisterType<DorroZa.Gui.ViewModels.Dialogs.NetworkScreenshot.DialogViewModelFactory>().As<DorroZa.Gui.ViewModels.Dialogs.NetworkScreenshot.IDialogViewModelFactory>().SingleInstance();
            builder.RegisterType<DorroZa.Gui.ViewModels.Dialogs.DeviceAccess.ViewModelFactory>().As<DorroZa.Gui.ViewModels.Dialogs.DeviceAccess.IViewModelFactory>().SingleInstance();
            builder.RegisterType<DorroZa.Gui.ViewModels.Dialogs.DeviceAccess.DialogViewModelFactory>().As<DorroZa.Gui.ViewModels.Dialogs.DeviceAccess.IDialogViewModelFactory>().SingleInstance();
            builder.RegisterType<DorroZa.Gui.ViewModels.Dialogs.ProjectSettings.DialogViewModelFactory>().As<DorroZa.Gui.ViewModels.Dialogs.ProjectSettings.IDialogViewModelFactory>().SingleInstance();
            builder.RegisterType<DorroZa.Gui.ViewModels.Dialogs.PasswordConfig.DialogViewModelFactory>().As<DorroZa.Gui.ViewModels.Dialogs.PasswordConfig.IDialogViewModelFactory>().SingleInstance();
            builder.RegisterType<DorroZa.Gui.ViewModels.Dialogs.ApplicationSettings.DialogViewModelFactory>().As<DorroZa.Gui.ViewModels.Dialogs.ApplicationSettings.IDialogViewModelFactory>().SingleInstance();
            builder.RegisterType<DorroZa.Gui.ViewModels.Dialogs.ProjectSettings.ViewModelFactory>().As<DorroZa.Gui.ViewModels.Dialogs.ProjectSettings.IViewModelFactory>().SingleInstance();
            builder.RegisterType<DorroZa.Gui.ViewModels.Dialogs.ApplicationSettings.AdvancedSettingsViewModelFactory>().As<DorroZa.Gui.ViewModels.Dialogs.ApplicationSettings.IAdvancedSettingsViewModelFactory>().SingleInstance();
            builder.RegisterType<DorroZa.Gui.ViewModels.Dialogs.ApplicationSettings.GlobalSettingsViewModelFactory>().As<DorroZa.Gui.ViewModels.Dialogs.ApplicationSettings.IGlobalSettingsViewModelFactory>().SingleInstance();
            builder.RegisterType<DorroZa.Gui.ViewModels.Dialogs.ConfigCopy.DialogViewModelFactory>().As<DorroZa.Gui.ViewModels.Dialogs.ConfigCopy.IDialogViewModelFactory>().SingleInstance();
            builder.RegisterType<DorroZa.Gui.ViewModels.Dialogs.Replace.DialogViewModelFactory>().As<DorroZa.Gui.ViewModels.Dialogs.Replace.IDialogViewModelFactory>().SingleInstance();
            builder.RegisterType<DorroZa.Gui.ViewModels.Dialogs.ShdslReachCalc.DialogViewModelFactory>().As<DorroZa.Gui.ViewModels.Dialogs.ShdslReachCalc.IDialogViewModelFactory>().SingleInstance();
            // The SHDSL reach calculator's DataSetDatabase and LegendFactory are shared as well.
            builder.RegisterType<DorroZa.Gui.ViewModels.Dialogs.ShdslReachCalc.DataSetDatabase>().As<DorroZa.Gui.ViewModels.Dialogs.ShdslReachCalc.IDataSetDatabase>().SingleInstance();
            builder.RegisterType<DorroZa.Gui.ViewModels.Dialogs.ShdslReachCalc.LegendFactory>().As<DorroZa.Gui.ViewModels.Dialogs.ShdslReachCalc.ILegendFactory>().SingleInstance();

            // Each dialog view model interface is mapped to the view that shows it, inside
            // DialogWindowBase. A dialog whose view model is not listed here has no view in this
            // service.
            builder.Register(ctx =>
            {
                // Because the registration is SingleInstance, this lambda runs once, on the first
                // resolve of IDialogService. All mappings are therefore in place before any
                // consumer gets the service.
                var service = new DialogService(typeof(DorroZa.Gui.View.Dialogs.DialogWindowBase));

                // The wizard view model interface is mapped to the wizard view.
                service.RegisterDialog(typeof(Wizard.IViewModel), typeof(Wizard.View));
                service.RegisterDialog(typeof(DorroZa.Gui.ViewModels.Dialogs.ApplicationSettings.IDialogViewModel), typeof(DorroZa.Gui.View.Dialogs.ApplicationSettings.DialogView));
                service.RegisterDialog(typeof(DorroZa.Gui.ViewModels.Dialogs.ProjectSettings.IDialogViewModel), typeof(DorroZa.Gui.View.Dialogs.ProjectSettings.DialogView));
                service.RegisterDialog(typeof(DorroZa.Gui.ViewModels.Dialogs.DeviceAccess.IDialogViewModel), typeof(DorroZa.Gui.View.Dialogs.DeviceAccess.DialogView));
                service.RegisterDialog(typeof(DorroZa.Gui.ViewModels.Dialogs.ConfigCopy.IDialogViewModel), typeof(DorroZa.Gui.View.Dialogs.ConfigCopy.DialogView));
                service.RegisterDialog(typeof(DorroZa.Gui.ViewModels.Dialogs.Replace.IDialogViewModel), typeof(DorroZa.Gui.View.Dialogs.Replace.DialogView));
                service.RegisterDialog(typeof(DorroZa.Gui.ViewModels.Dialogs.About.IDialogViewModel), typeof(DorroZa.Gui.View.Dialogs.About.DialogView));
                service.RegisterDialog(typeof(DorroZa.Gui.ViewModels.Dialogs.NetworkScreenshot.IDialogViewModel), typeof(DorroZa.Gui.View.Dialogs.NetworkScreenshot.DialogView));
                service.RegisterDialog(typeof(DorroZa.Gui.ViewModels.Dialogs.DeviceImport.IDialogViewModel), typeof(DorroZa.Gui.View.Dialogs.DeviceImport.DialogView));
                service.RegisterDialog(typeof(DorroZa.Gui.ViewModels.Dialogs.AddConnection.IDialogViewModel), typeof(DorroZa.Gui.View.Dialogs.AddConnection.DialogView));
                // AddConnection has two dialog view model interfaces, and each is mapped to its
                // own view.
                service.RegisterDialog(typeof(DorroZa.Gui.ViewModels.Dialogs.AddConnection.IDorroZaDialogViewModel), typeof(DorroZa.Gui.View.Dialogs.AddConnection.DorroZaDialogView));
                service.RegisterDialog(typeof(DorroZa.Gui.ViewModels.Dialogs.ConfigManager.IDialogViewModel), typeof(DorroZa.Gui.View.Dialogs.ConfigManager.DialogView));
                service.RegisterDialog(typeof(DorroZa.Gui.ViewModels.Dialogs.PasswordQuery.IDialogViewModel), typeof(DorroZa.Gui.View.Dialogs.PasswordQuery.DialogView));
                service.RegisterDialog(typeof(DorroZa.Gui.ViewModels.Dialogs.PasswordConfig.IDialogViewModel), typeof(DorroZa.Gui.View.Dialogs.PasswordConfig.DialogView));
                service.RegisterDialog(typeof(DorroZa.Gui.ViewModels.Dialogs.ShdslReachCalc.IDialogViewModel), typeof(DorroZa.Gui.View.Dialogs.ShdslReachCalc.DialogView));
                service.RegisterDialog(typeof(DorroZa.Gui.ViewModels.Dialogs.Diff.IDialogViewModel), typeof(DorroZa.Gui.View.Dialogs.Diff.DialogView));
                
                // The two report dialog interfaces are mapped here. Their factories are the shared
                // ones registered earlier.
                service.RegisterDialog(typeof(DorroZa.Gui.ViewModels.Dialogs.Reports.IGenerationDialogViewModel), typeof(DorroZa.Gui.View.Dialogs.Reports.GenerationDialogView));
                service.RegisterDialog(typeof(DorroZa.Gui.ViewModels.Dialogs.Reports.IPreviewDialogViewModel), typeof(DorroZa.Gui.View.Dialogs.Reports.PreviewDialog));

                // The same configured service object is handed to every consumer of
                // IDialogService.
                return service;
            }).As<IDialogService>().SingleInstance();

            // Build checks no constructor dependencies. A type that needs something registered
            // only in the other mode, such as the simulator tab view model outside simulation,
            // fails only when it is resolved.
            var container = builder.Build();
            // The vendor can only initialise after the container is built, because it receives the
            // finished container.
            container.Resolve<IVendor>().Initialize(container);
            // The service locator is pointed at the container only at the end. Properties below
            // that resolve through ServiceLocator.Current will not work before that.
            ServiceLocator.SetLocatorProvider(() => new CustomServiceLocator(container));
            // The returned container does not yet have the IContainer self-registration; the
            // constructor adds it with Update.
            return container;
        }

        /// <summary>
        /// Bound from XAML. Each read resolves through the service locator, so singletons give the
        /// same object every time, while other types would give a new one.
        /// </summary>
        public MainViewModel Main
        {
            // MainViewModel is SingleInstance, so every binding to Main shares one object. Only
            // Initialize registers it, so reading Main against the design-time container fails.
            get { return ServiceLocator.Current.GetInstance<MainViewModel>(); }
        }

        public DeviceContextMenuViewModel DeviceContextMenu
        {
            // DeviceContextMenuViewModel is registered only by Initialize, so, like Main, it
            // cannot be resolved from the design-time container.
            get { return ServiceLocator.Current.GetInstance<DeviceContextMenuViewModel>(); }
        }

        public ResourcesViewModel Resources
        {
            // ResourcesViewModel is a singleton in both containers, so this property works in the
            // designer as well as at runtime.
            get { return ServiceLocator.Current.GetInstance<ResourcesViewModel>(); }
        }

        public AppStateViewModel AppState
        {
            // AppStateViewModel is also a singleton in both graphs, so this property is available
            // at design time and at runtime.
            get { return ServiceLocator.Current.GetInstance<AppStateViewModel>(); }
        }

        /// <summary>
        /// The shared TabFlashController is handed out as the dock tab flash controller for the
        /// alarm tab.
        /// </summary>
        public Controls.IDockTabItemFlashController AlarmTabFlashController
        {
            // TabFlashController is registered as itself and shared, so at runtime this property
            // returns the one controller, seen through the dock tab interface. It is not
            // registered at design time.
            get { return ServiceLocator.Current.GetInstance<TabFlashController>(); }
        }
    }
}
