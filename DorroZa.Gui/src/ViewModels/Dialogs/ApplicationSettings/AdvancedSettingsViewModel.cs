using GalaSoft.MvvmLight;
using System;
using System.Collections.Generic;
using DorroZa.Common;
using DorroZa.DataAccess.Settings;

namespace DorroZa.Gui.ViewModels.Dialogs.ApplicationSettings
{
    /// <summary>
    /// View model for the advanced application settings: the graph layout algorithm and the device
    /// image rendering mode.
    /// </summary>
    public class AdvancedSettingsViewModel
        : WeViewModelBase, IAdvancedSettingsViewModel
    {
        
        #pragma warning disable 0114

        private string m_layoutAlgorithmType;

        /// <summary>
        /// Gets or sets the device layout type.
        /// </summary>
        /// <value>The device layout type.</value>
        public string LayoutAlgorithmType
        {
            get { return m_layoutAlgorithmType; }
            set
            {
                // Ordinal comparison makes names that differ only in case count as a change.
                if (String.Equals(m_layoutAlgorithmType, value, StringComparison.Ordinal))
                    return;

                m_layoutAlgorithmType = value;
                RaisePropertyChanged("LayoutAlgorithmType");
            }
        }

        #pragma warning restore 0114
        
        /// <summary>
        /// Gets the list of available layout algorithm types.
        /// </summary>
        /// <value>The list of available layout algorithm types.</value>
        public IList<string> LayoutAlgorithmTypes
        {
            get { return m_layoutAlgorithmTypes; }
        }

        private readonly IList<string> m_layoutAlgorithmTypes = new List<string>();

        #pragma warning disable 0114

        private string m_deviceRenderingMode;

        /// <summary>
        /// Gets or sets the device rendering mode.
        /// </summary>
        /// <value>The device rendering mode.</value>
        public string DeviceRenderingMode
        {
            get { return m_deviceRenderingMode; }
            set
            {
                if (String.Equals(m_deviceRenderingMode, value, StringComparison.Ordinal))
                    return;

                m_deviceRenderingMode = value;
                RaisePropertyChanged("DeviceRenderingMode");
            }
        }

        #pragma warning restore 0114

        /// <summary>
        /// Gets the list of available device rendering modes.
        /// </summary>
        /// <value>The list of available device rendering modes.</value>
        public IList<string> DeviceRenderingModes
        {
            get { return m_deviceRenderingModes; }
        }

        private readonly IList<string> m_deviceRenderingModes = new List<string>();
        
        /// <summary>
        /// Gets a value indicating whether this instance is modified.
        /// </summary>
        /// <value><c>true</c> if this instance is modified; otherwise, <c>false</c>.</value>
        public bool IsModified
        {
            // Always reports modified, so callers treat these settings as changed even when
            // nothing was edited.
            get { return true; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="AdvancedSettingsViewModel"/> class.
        /// </summary>
        /// <param name="appSettings"></param>
        /// <param name="runtimeEnvironment"></param>
        public AdvancedSettingsViewModel(IAppSettings appSettings, IRuntimeEnvironment runtimeEnvironment)
        {
            if (appSettings == null)
                throw new ArgumentNullException("appSettings");
            if (runtimeEnvironment == null)
                throw new ArgumentNullException("runtimeEnvironment");

            // The stored values are taken as they are and are not checked against the lists below.
            // A value missing from a list still becomes the current value.
            LayoutAlgorithmType = appSettings.LayoutAlgorithmType;
            DeviceRenderingMode = appSettings.DeviceRenderingMode;

            // These names are the layout choices offered to the user. Renaming one here breaks
            // stored settings that still use the old name.
            m_layoutAlgorithmTypes.Add("BoundedFR");
            m_layoutAlgorithmTypes.Add("FR");
            m_layoutAlgorithmTypes.Add("Circular");
            m_layoutAlgorithmTypes.Add("CompoundFDP");
            m_layoutAlgorithmTypes.Add("ISOM");
            m_layoutAlgorithmTypes.Add("KK");
            m_layoutAlgorithmTypes.Add("LinLog");
            m_layoutAlgorithmTypes.Add("Tree");
            
            // The rendering mode names here are the choices offered to the user. Renaming one
            // breaks stored settings that use the old name.
            m_deviceRenderingModes.Add("HighQuality");
            m_deviceRenderingModes.Add("NearestNeighbor");
            m_deviceRenderingModes.Add("Linear");
        }
    }
}
