/*
 * Starts the GUI: checks the vendor, runs module initialization, hooks unhandled exceptions, then
 * parses the command line and either shows a help dialog or sets the version flag and runs the App
 * until it exits. An unhandled exception is passed to a crash dump service found through the
 * service locator, and the process then exits with that exception's HRESULT. CustomServiceLocator
 * adapts an Autofac component context to the service locator base class.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using Autofac;
using Microsoft.Practices.ServiceLocation;
using VendorBranding;
using DevExpress.Xpf.Utils;

namespace DorroZa.Gui
{
    public static class Entrypoint
    {
        public static void Start(Assembly entryAssembly, IVendor vendor, string[] args)
        {
            if (vendor == null)
                throw new ArgumentNullException(nameof(vendor));

            ModuleInitializer.Initialize();

            // The handler is attached after module initialization, so an exception thrown there
            // does not reach the crash dump.
            AppDomain.CurrentDomain.UnhandledException += OnUnhandledException;

            var cmdLineParams = new CommandLineSwitches(args);

            if (cmdLineParams.ShowHelp)
            {
                var dialog = new DorroZa.Gui.View.Dialogs.HelpDialog(cmdLineParams.ParameterDescriptions);
                dialog.ShowDialog();
            }
            else
            {
                #region General setup

                Common.Version.TreatSpecialTestVersionAs4x = cmdLineParams.DevVersionIs4X;

                App app = new App(entryAssembly, vendor, cmdLineParams);
                app.InitializeComponent();
                app.Run();

                #endregion
            }
        }

        private static void OnUnhandledException(object sender, UnhandledExceptionEventArgs e)
        {
            try
            {
                // When ExceptionObject is not an Exception, the as-casts yield null for both the
                // dump and the exit code. Exit is reached only if lookup and dump succeed;
                // otherwise the error is swallowed.
                ServiceLocator.Current.GetInstance<CrashDump.IService>().Dump(e.ExceptionObject as Exception);
                Environment.Exit(Marshal.GetHRForException(e.ExceptionObject as Exception));
            }
            catch (Exception)
            {
                // We do not really want to care if we are unable to dump!
            }
        }
    }

    /// <summary>
	/// Implements a minimal service locator on top of the Autofac IOC container: Supports keyed and non-keyed 
	/// resolution as well as GetAllInstances<T>.
	/// </summary>
	public class CustomServiceLocator : Microsoft.Practices.ServiceLocation.ServiceLocatorImplBase
    {
        private readonly Autofac.IComponentContext m_container;

        public CustomServiceLocator(Autofac.IComponentContext container)
        {
            if (container == null) throw new ArgumentNullException(nameof(container));
            m_container = container;
        }

        protected override object DoGetInstance(Type serviceType, string key)
        {
            if (serviceType == null) throw new ArgumentNullException(nameof(serviceType));

            // Any non-null key, even an empty one, selects a named registration.
            return key != null ? m_container.ResolveNamed(key, serviceType) : m_container.Resolve(serviceType);
        }

        protected override System.Collections.Generic.IEnumerable<object> DoGetAllInstances(Type serviceType)
        {
            if (serviceType == null) throw new ArgumentNullException(nameof(serviceType));

            // For a service Foo this resolves IEnumerable<Foo>, which Autofac fills with every
            // registration of Foo, or leaves empty if there are none.
            var enumerableType = typeof (System.Collections.Generic.IEnumerable<>).MakeGenericType(serviceType);
            object instance = m_container.Resolve(enumerableType);

            return ((System.Collections.IEnumerable) instance).Cast<object>();
        }

        /// <summary>
        /// Null when the context is not an IContainer, such as a lifetime scope.
        /// </summary>
        public Autofac.IContainer Container => m_container as Autofac.IContainer;
    }
}
