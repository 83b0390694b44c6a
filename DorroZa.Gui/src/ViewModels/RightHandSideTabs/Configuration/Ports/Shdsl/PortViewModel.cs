/*
 * Holds the editable state of one SHDSL port, seeded from the configuration read from the device,
 * and rebuilds a services-side configuration from the current choices on demand. Each setter
 * stores the new value and raises PropertyChanged for itself and for the derived Configuration and
 * IsDirty properties. It then fires IsDirtyChanged so listeners can track unsaved ports. IsDirty
 * compares current values with those derived again from a baseline configuration, and
 * CommitChanges replaces that baseline with the current Configuration. Link rate and noise margin
 * apply only in the CO role.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Practices.ServiceLocation;
using DorroZa.Common;
using DorroZa.Services.TaldeVik.Shdsl;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Ports.Shdsl
{
    public class PortViewModel : ValidatingViewModelBase, IPortViewModel
    {
        public PortViewModel(
            IDeviceViewModel device,
            SingleTaldeVikPortName portName,
            DorroZa.Services.TaldeVik.Shdsl.PortConfiguration originalConfiguration,
            bool isLinkUp)
        {
            if (device == null) throw new ArgumentNullException("device");
            if (portName == null) throw new ArgumentNullException("portName");
            if (originalConfiguration == null) throw new ArgumentNullException("originalConfiguration");

            Device = device;
            PortName = portName;
            IsLinkUp = isLinkUp;
            // The original configuration is the baseline for IsDirty until CommitChanges replaces
            // it.
            m_originalConfiguration = originalConfiguration;

            // Role and link rate are written straight to their fields, so no property-change,
            // RoleChanged or LinkRateChanged events fire during construction; the other values go
            // through their setters. For a CPE configuration, the link rate and noise margin start
            // as null.
            m_role = GetRole(originalConfiguration);
            m_linkRate = GetLinkRate(originalConfiguration);
            NoiseMargin = GetNoiseMargin(originalConfiguration);
            GhsThreshold = Shdsl.GhsThreshold.Make(originalConfiguration.GhsThreshold);
            Emf = originalConfiguration.Emf;
            LowJitter = originalConfiguration.LowJitter;
            // Setting Enabled here cannot open the warning dialog. m_enabled starts false and the
            // prompt needs a change to false: an original IsEnabled of false equals the field, and
            // true is not a disable.
            Enabled = originalConfiguration.IsEnabled;
        }

        public bool Enabled
        {
            get { return m_enabled; }
            set
            {
                // Only turning off a port whose link is up asks for confirmation. Answering No
                // leaves m_enabled unchanged and raises no property change, although
                // IsDirtyChanged still fires below.
                if (value != m_enabled && IsLinkUp && !value)
                {
                    var dialogService = ServiceLocator.Current.GetInstance<IDialogService>();
                    var responce = dialogService.MessageBox(
                        "You are about to disable a used port. Do you you want to proceed?",
                        "Warning",
                        System.Windows.MessageBoxButton.YesNo,
                        System.Windows.MessageBoxResult.No,
                        System.Windows.MessageBoxImage.Exclamation);
                    if (responce == System.Windows.MessageBoxResult.Yes)
                    {
                        m_enabled = false;
                        RaisePropertyChanged("Configuration");
                        RaisePropertyChanged("IsDirty");
                        RaisePropertyChanged("Enabled");
                    }
                }
                else
                {
                    m_enabled = value;
                    RaisePropertyChanged("Configuration");
                    RaisePropertyChanged("IsDirty");
                    RaisePropertyChanged("Enabled");
                }
                RaiseIsDirty();
            }
        }

        private Role GetRole(DorroZa.Services.TaldeVik.Shdsl.PortConfiguration configuration)
        {
            // Any configuration that is not a CoPortConfiguration maps to Cpe.
            return configuration is CoPortConfiguration
                ? Shdsl.Role.Co
                : Shdsl.Role.Cpe;
        }

        private LinkRate GetLinkRate(DorroZa.Services.TaldeVik.Shdsl.PortConfiguration configuration)
        {
            // Matches against the list for the device's current turbo capability. SingleOrDefault
            // returns null when no entry matches and throws if more than one does; a CPE
            // configuration gives null.
            var coPortConfiguration = configuration as CoPortConfiguration;
            return coPortConfiguration != null
                ? AvailableLinkRates.SingleOrDefault(r => r.Is(coPortConfiguration.LinkRate))
                : null;
        }

        private Shdsl.NoiseMargin GetNoiseMargin(DorroZa.Services.TaldeVik.Shdsl.PortConfiguration configuration)
        {
            var coPortConfiguration = configuration as CoPortConfiguration;
            return coPortConfiguration != null
                ? Shdsl.NoiseMargin.Make(coPortConfiguration.NoiseMargin)
                : null;
        }

        public IDeviceViewModel Device { get; }

        public SingleTaldeVikPortName PortName { get; }

        public bool IsLinkUp
        {
            get { return m_isLinkUp; }
            set
            {
                if (m_isLinkUp == value) return;
                m_isLinkUp = value;
                RaisePropertyChanged("IsLinkUp");
            }
        }

        public IList<Role> AvailableRoles
        {
            get { return Role.Available.ToList(); }
        }

        public Role Role
        {
            get
            {
                return m_role;
            }
            set
            {
                // The constructor always sets m_role, so assigning null gets past this check and
                // reaches the throw.
                if (Equals(m_role, value)) return;
                if (value == null) throw new ArgumentNullException("value");
                if (!Equals(m_role, value))
                {
                    m_role = value;
                    // A role change also decides whether link rate and noise margin are used, so
                    // the bindings on those and on IsCo are refreshed too.
                    RaisePropertyChanged("IsCo");
                    RaisePropertyChanged("Configuration");
                    RaisePropertyChanged("IsDirty");
                    RaisePropertyChanged("LinkRate");
                    RaisePropertyChanged("IsAutoLinkRate");
                    RaisePropertyChanged("NoiseMargin");
                    RaisePropertyChanged("Role");
                    RoleChanged?.Invoke(this);
                    RaiseIsDirty();
                }
            }
        }

        public event Action<IPortViewModel> RoleChanged;
        public IList<LinkRate> AvailableLinkRates
        {
            get
            {
                // Turbo-capable devices get the extended list; each read builds a new list of new
                // instances.
                return (Device.IsTurboCapable
                        ? LinkRate.AvailableTurboLinkRates
                        : LinkRate.AvailableLinkRates).ToList();
            }
        }

        public LinkRate LinkRate
        {
            get
            {
                return m_linkRate;
            }
            set
            {
                // Comparison uses Equals, so picking an equal entry from a newly built list is not
                // a change. For example, if the current rate is 2048 kbps and a new 2048 instance
                // is assigned, no event fires.
                if (!Equals(m_linkRate, value))
                {
                    m_linkRate = value;
                    RaisePropertyChanged("Configuration");
                    RaisePropertyChanged("IsAutoLinkRate");
                    RaisePropertyChanged("IsDirty");
                    RaisePropertyChanged("NoiseMargin");
                    RaisePropertyChanged("LinkRate");
                    LinkRateChanged?.Invoke(this);
                    RaiseIsDirty();
                }
            }
        }

        public event Action<IPortViewModel> LinkRateChanged;

        public IList<GhsThreshold> AvailableGhsThresholds
        {
            // Builds a new array on each read, in the order Disabled, Low, Medium, High.
            get { return new[] { GhsThreshold.Disabled, GhsThreshold.Low, GhsThreshold.Medium, GhsThreshold.High }; }
        }

        public GhsThreshold GhsThreshold
        {
            set
            {
                if (Equals(m_ghsThreshold, value)) return;
                m_ghsThreshold = value;
                RaisePropertyChanged("Configuration");
                RaisePropertyChanged("IsDirty");
                RaisePropertyChanged("GhsThreshold");
                RaiseIsDirty();
            }
            get
            {
                return m_ghsThreshold;
            }

        }

        public IList<NoiseMargin> AvailableNoiseMargins
        {
            get { return new[] { NoiseMargin.Reliable, NoiseMargin.Normal, NoiseMargin.HighSpeed }; }
        }

        public NoiseMargin NoiseMargin
        {
            get
            {
                return m_noiseMargin;
            }
            set
            {
                if (Equals(m_noiseMargin, value)) return;
                m_noiseMargin = value;
                RaisePropertyChanged("Configuration");
                RaisePropertyChanged("IsDirty");
                RaisePropertyChanged("NoiseMargin");
                RaiseIsDirty();
            }
        }

        public bool Emf
        {
            set
            {
                if (m_emf == value) return;
                m_emf = value;
                RaisePropertyChanged("Configuration");
                RaisePropertyChanged("IsDirty");
                RaisePropertyChanged("Emf");
                RaiseIsDirty();
            }
            get { return m_emf; }
        }

        public bool LowJitter
        {
            set
            {
                if (m_lowJitter == value) return;
                m_lowJitter = value;
                RaisePropertyChanged("Configuration");
                RaisePropertyChanged("IsDirty");
                RaisePropertyChanged("LowJitter");
                RaiseIsDirty();
            }
            get { return m_lowJitter; }
        }

        public bool IsCo
        {
            get { return Equals(m_role, Shdsl.Role.Co); }
        }

        /// <summary>
        /// Builds a fresh configuration object on each read. In the CO role m_linkRate must be
        /// non-null, as the LinkRate validation rule requires. A null noise margin is stored as
        /// Reliable.
        /// </summary>
        public DorroZa.Services.TaldeVik.Shdsl.PortConfiguration Configuration
        {
            get
            {
                DorroZa.Services.TaldeVik.Shdsl.PortConfiguration result;
                if (IsCo)
                {
                    result = new CoPortConfiguration
                    {
                        LinkRate = m_linkRate.Configuration,
                        NoiseMargin = NoiseMargin?.Configuration ?? DorroZa.Services.TaldeVik.Shdsl.NoiseMargin.Reliable
                    };
                }
                else result = new CpePortConfiguration();
                // The fields shared by both roles are copied after the role-specific object is
                // chosen.
                result.Emf = Emf;
                result.GhsThreshold = GhsThreshold.Configuration;
                result.LowJitter = LowJitter;
                result.IsEnabled = Enabled;
                return result;
            }
        }

        public bool IsAutoLinkRate
        {
            // True for either automatic choice; a null link rate (no selection) counts as not
            // automatic.
            get { return m_linkRate != null && (m_linkRate is AutoLinkRate || m_linkRate is TurboAutoLinkRate); }
        }

        public bool IsDirty
        {
            get
            {
                // Each current value is compared with the value derived again from the baseline,
                // using the value-based Equals of the option types. For example, if the baseline
                // is CO at 2048 kbps and the user picks another 2048 entry, ManualLinkRate.Equals
                // compares speeds and the port stays clean.
                if (!Equals(m_role, GetRole(m_originalConfiguration))) return true;
                // In the CPE role, link rate and noise margin are ignored because Configuration
                // does not carry them.
                if (IsCo)
                {
                    if (!Equals(m_linkRate, GetLinkRate(m_originalConfiguration))) return true;
                    if (!Equals(NoiseMargin, GetNoiseMargin(m_originalConfiguration))) return true;
                }
                if (Enabled != m_originalConfiguration.IsEnabled) return true;
                if (!Equals(Shdsl.GhsThreshold.Make(m_originalConfiguration.GhsThreshold), GhsThreshold)) return true;
                if (Emf != m_originalConfiguration.Emf) return true;
                if (LowJitter != m_originalConfiguration.LowJitter) return true;
                return false;
            }
        }

        public event Action<IPortViewModel> IsDirtyChanged;

        public void CommitChanges()
        {
            // The baseline becomes what Configuration produces, so IsDirty turns false as long as
            // each value maps back to an equal option. Only IsDirtyChanged is raised here, not a
            // PropertyChanged for IsDirty.
            m_originalConfiguration = Configuration;
            RaiseIsDirty();
        }

        private void RaiseIsDirty()
        {
            IsDirtyChanged?.Invoke(this);
        }

        /// <summary>
        /// Both rules apply only in the CO role. A link rate is always required, but a noise margin
        /// is required only when the link rate is automatic.
        /// </summary>
        protected override void InitalizeValidationRules(IValidationRuleRegistrar registrar)
        {
            registrar.AddRule(
                () => LinkRate,
                newLinkRate =>
                {
                    if (IsCo && newLinkRate == null)
                        return "You must select a link rate.";
                    return null;
                });
            registrar.AddRule(
                () => NoiseMargin,
                newNoiseMargin =>
                {
                    if (IsCo && IsAutoLinkRate && newNoiseMargin == null)
                        return "You must select a noise margin.";
                    return null;
                });
        }

        private DorroZa.Services.TaldeVik.Shdsl.PortConfiguration m_originalConfiguration;

        private Role m_role;

        private LinkRate m_linkRate;

        private bool m_emf;

        private bool m_lowJitter;

        private GhsThreshold m_ghsThreshold;

        private NoiseMargin m_noiseMargin;

        private bool m_enabled;

        private bool m_isLinkUp;
    }
}
