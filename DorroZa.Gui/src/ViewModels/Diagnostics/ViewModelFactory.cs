/*
 * Builds the diagnostics ViewModel from eleven dependencies supplied once to the constructor. Each
 * dependency is null-checked up front, so a missing one fails when the factory is built rather
 * than when a view model is created. Create can be called any number of times. Each call returns a
 * new ViewModel that receives the same stored instances.
 */
using System;
using DorroZa.ApplicationServices;
using DorroZa.Common;
using DorroZa.Diagnostics;
using GalaSoft.MvvmLight.Messaging;
using log4net;

namespace DorroZa.Gui.ViewModels.Diagnostics
{
    public class ViewModelFactory : IViewModelFactory
    {
        private readonly IMonitoredDeviceViewModelFactory m_monitoredDeviceViewModelFactory;
        private readonly ISelectionService m_selectionService;
        private readonly IDialogService m_dialogService;
        private readonly ITimeProvider m_timeProvider;
        private readonly IEngine m_engine;
        private readonly IMessenger m_messenger;
        private readonly IGlobalState m_globalState;
        private readonly IUIThreadSynchronizer m_uiThreadSynchronizer;
        private readonly IMeasurementFileExporterFactory m_measurementFileExporterFactory;
        private readonly ILog m_log;
        private readonly ICommandLineSwitches m_commandLineSwitches;

        /// <summary>
        /// Create forwards the dependencies in the order they are declared here. Adding one means
        /// changing the fields, this constructor and the Create call together.
        /// </summary>
        public ViewModelFactory(
            IMonitoredDeviceViewModelFactory monitoredDeviceViewModelFactory,
            ISelectionService selectionService,
            IDialogService dialogService,
            ITimeProvider timeProvider,
            IEngine engine,
            IMessenger messenger,
            IGlobalState globalState, 
            IUIThreadSynchronizer uiThreadSynchronizer,
            IMeasurementFileExporterFactory measurementFileExporterFactory,
            ILog log,
            ICommandLineSwitches commandLineSwitches)
        {
            // Each check names its parameter in the ArgumentNullException, so the message points
            // at the dependency that was not supplied.
            if (monitoredDeviceViewModelFactory == null) throw new ArgumentNullException("monitoredDeviceViewModelFactory");
            if (selectionService == null) throw new ArgumentNullException("selectionService");
            if (dialogService == null) throw new ArgumentNullException("dialogService");
            if (timeProvider == null) throw new ArgumentNullException("timeProvider");
            if (engine == null) throw new ArgumentNullException("engine");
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
            m_engine = engine;
            m_messenger = messenger;
            m_globalState = globalState;
            m_uiThreadSynchronizer = uiThreadSynchronizer;
            m_measurementFileExporterFactory = measurementFileExporterFactory;
            m_log = log;
            m_commandLineSwitches = commandLineSwitches;
        }

        /// <summary>
        /// No state is kept between calls. Every ViewModel shares the stored services but is a
        /// separate instance.
        /// </summary>
        public IViewModel Create()
        {
            return new ViewModel(m_monitoredDeviceViewModelFactory, m_selectionService, m_dialogService, m_timeProvider, m_engine, m_messenger, m_globalState, m_uiThreadSynchronizer, m_measurementFileExporterFactory, m_log, m_commandLineSwitches);
        }
    }
}
