/*
 * Groups the four security sub-tab view models, baselines, MAC filter, 802.1X port access and
 * hardening, into one object whose read-only properties expose them.
 */
using System;
using JetBrains.Annotations;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Security
{
    public class ViewModel : IViewModel
    {
        /// <summary>
        /// Each argument is required; null for any of them throws ArgumentNullException naming that
        /// parameter, and the properties are fixed afterwards.
        /// </summary>
        public ViewModel([NotNull] ConfigurationBaselines.IViewModel baselines, 
                         [NotNull] MacFilter.IViewModel macFilter, 
                         [NotNull] PortAccess8021x.IViewModel portAccess8021X, 
                         [NotNull] Hardening.IViewModel hardening)
        {
            if (baselines == null) throw new ArgumentNullException(nameof(baselines));
            if (macFilter == null) throw new ArgumentNullException(nameof(macFilter));
            if (portAccess8021X == null) throw new ArgumentNullException(nameof(portAccess8021X));
            if (hardening == null) throw new ArgumentNullException(nameof(hardening));

            Baselines = baselines;
            MacFilter = macFilter;
            PortAccess8021x = portAccess8021X;
            Hardening = hardening;
        }

        public ConfigurationBaselines.IViewModel Baselines { get; }
        public MacFilter.IViewModel MacFilter { get; }
        public PortAccess8021x.IViewModel PortAccess8021x { get; }
        public Hardening.IViewModel Hardening { get; }
    }
}
