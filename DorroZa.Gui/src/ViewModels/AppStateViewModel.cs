/*
 * Exposes application-wide display state for binding: a bitmap scaling mode derived from the
 * device rendering setting, an edge-info toggle and the experimental-features switch. A settings
 * event re-raises DeviceRenderOptions so that bindings read the new mode.
 */
using System;
using System.Windows.Media;
using DorroZa.DataAccess.Settings;

namespace DorroZa.Gui.ViewModels
{
    public class AppStateViewModel : WeViewModelBase
    {
        private readonly IAppSettings m_appSettings;
        private readonly ICommandLineSwitches m_commandLineSwitches;
        private bool m_showEdgeInfo;

        public AppStateViewModel(IAppSettings appSettings, ICommandLineSwitches commandLineSwitches)
        {
            if (appSettings == null) throw new ArgumentNullException("appSettings");
            if (commandLineSwitches == null) throw new ArgumentNullException("commandLineSwitches");

            m_appSettings = appSettings;
            m_commandLineSwitches = commandLineSwitches;
            m_appSettings.DeviceRenderingModeChanged += () => RaisePropertyChanged("DeviceRenderOptions");
        }

        public BitmapScalingMode DeviceRenderOptions
        {
            get
            {
                // Case-sensitive prefix match. For example, "HighQuality" maps to HighQuality and
                // "NearestNeighbor" maps to NearestNeighbor, while "hi", "LowQuality" or an empty
                // string fall through to LowQuality.
                if (m_appSettings.DeviceRenderingMode.StartsWith("Hi"))
                    return BitmapScalingMode.HighQuality;
                else if (m_appSettings.DeviceRenderingMode.StartsWith("Ne"))
                    return BitmapScalingMode.NearestNeighbor;
                return BitmapScalingMode.LowQuality;
            }
        }

        public bool ShowEdgeInfo
        {
            set
            {
                // Notifies only on an actual change, so setting the same value twice raises one
                // event.
                if (m_showEdgeInfo == value)
                    return;
                m_showEdgeInfo = value;
                RaisePropertyChanged("ShowEdgeInfo");
            }
            get { return m_showEdgeInfo; }
        }
        /// <summary>
        /// Read from the switches on every access, with no change notification.
        /// </summary>
        public bool ExperimentalFeatures { get { return m_commandLineSwitches.ExperimentalFeatures; } }
    }
}
