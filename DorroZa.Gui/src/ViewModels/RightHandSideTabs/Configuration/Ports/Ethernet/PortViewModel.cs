/*
 * Models one Ethernet port's editable settings: speed mode, ingress and egress rate limits,
 * enabled state and packet-match flags. The port type string given at construction fixes the speed
 * choices and the fastest rate. The selected speed then decides which megabit presets the ingress
 * and egress limit lists offer. Changing Speed rebuilds both lists and reselects the previous
 * limit when an equal entry survives, otherwise the no-limit entry. Limits passed to the
 * constructor stay selectable even when they match no preset, and disabling a port whose link is
 * up asks for confirmation through the dialog service.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using GalaSoft.MvvmLight;
using Microsoft.Practices.ServiceLocation;
using MvvmDialogs;
using VendorBranding;
using DorroZa.ApplicationServices;
using DorroZa.Common;
using DorroZa.Models;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Ports.Ethernet {
    public class PortViewModel : WeViewModelBase {
        private string m_speed;
        /// <summary>
        /// Fastest rate the port type allows, fixed in the constructor; an "auto" speed reports
        /// this value as the current rate.
        /// </summary>
        public BitRatePortSpeedLimit m_maxPortSpeedLimit;
        /// <summary>
        /// Limits given to the constructor. Each preset rebuild appends them when no equal preset
        /// exists, so a device value such as 3 Mbps stays in the list.
        /// </summary>
        private readonly PortSpeedLimit m_originalEgressLimit;
        private readonly PortSpeedLimit m_originalIngressLimit;
        private PortSpeedLimit m_ingressLimit;
        private PortSpeedLimit m_egressLimit;
        /// <summary>
        /// Null when the port is not part of an aggregate; IsAggregated and ParentPortDescription
        /// read it.
        /// </summary>
        private readonly SingleTaldeVikPortName m_aggregatingParentPort;
        private bool m_isLinkUp;
        private bool m_matchAllPackets;
        private bool m_matchBroadcastPackets;
        private bool m_matchMulticastPackets;
        private bool m_matchUnknownUnicastPackets;

        public PortViewModel(SingleTaldeVikPortName portName, String speed, string type,
            PortSpeedLimit ingressLimit, PortSpeedLimit egressLimit,
            bool matchAllPackets, bool matchBroadcastPackets,
            bool matchMulticastPackets, bool matchUnknownUnicastPackets,
            SingleTaldeVikPortName aggregatingParentPort,
            bool isLinkUp, bool isEnabled) {
            if (portName == null) throw new ArgumentNullException(nameof(portName));
            PortName = portName;
            m_speed = speed;
            // The type prefix picks the speed choices and the maximum: "10/100TX" and "100FX" cap
            // at 100 Mbps, and any other type at 1 Gbps. A null type throws NullReferenceException
            // here.
            if (type.StartsWith("10/100TX")) {
                SpeedOptions = new ObservableCollection<String>() {
                    "auto", "10-half", "10-full", "100-half", "100-full"
                };
                m_maxPortSpeedLimit = new BitRatePortSpeedLimit(100, BitRateUnit.MegaBitsPerSecond);
            }
            else if (type.StartsWith("1000")) {
                SpeedOptions = new ObservableCollection<String>() {
                    "auto", "1000-half", "1000-full"
                };
                m_maxPortSpeedLimit = new BitRatePortSpeedLimit(1, BitRateUnit.GigaBitsPerSecond);
            }
            else if (type.StartsWith("100FX")) {
                SpeedOptions = new ObservableCollection<String>() {
                    "auto", "100-half", "100-full"
                };
                m_maxPortSpeedLimit = new BitRatePortSpeedLimit(100, BitRateUnit.MegaBitsPerSecond);
            }
            else if (type.StartsWith("NO")) {
                SpeedOptions = new ObservableCollection<String>() {
                    "auto"
                };
                if (!String.Equals(speed, "auto", StringComparison.OrdinalIgnoreCase)) {
                    SpeedOptions.Add(speed);
                }
                m_maxPortSpeedLimit = new BitRatePortSpeedLimit(1, BitRateUnit.GigaBitsPerSecond);
            }
            else {
                SpeedOptions = new ObservableCollection<String>() {
                    "auto", "10-half", "10-full", "100-half", "100-full", "1000-half", "1000-full"
                };
                m_maxPortSpeedLimit = new BitRatePortSpeedLimit(1, BitRateUnit.GigaBitsPerSecond);
            }

            
            // The originals are stored before the presets are built, because each rebuild appends
            // them. The presets must exist before IngressLimit and EgressLimit are set, so the
            // setters can swap in an equal preset instance.
            m_originalIngressLimit = ingressLimit;
            m_originalEgressLimit = egressLimit;
            MatchAllPackets = matchAllPackets;
            MatchBroadcastPackets = matchBroadcastPackets;
            MatchMulticastPackets = matchMulticastPackets;
            MatchUnknownUnicastPackets = matchUnknownUnicastPackets;
            m_aggregatingParentPort = aggregatingParentPort;
            IsLinkUp = isLinkUp;
            // With non-null limits passed in, each rebuild here finds no previous selection and
            // picks the no-limit entry until the lines below assign the real limits.
            UpdateIngressPresets();
            UpdateEgressPresets();
            IngressLimit = ingressLimit;
            EgressLimit = egressLimit;
            // m_enabled starts false, so this assignment never reaches the confirmation branch:
            // false is no change, and true is not a disable.
            Enabled = isEnabled;
        }

        public SingleTaldeVikPortName PortName { get; }

        public String Description => PortName.QualifiedName;

        public String ShortDescription => PortName.UnqualifiedName;

        public bool IsAggregated => m_aggregatingParentPort != null;

        public ObservableCollection<String> SpeedOptions { get; }

        public ObservableCollection<PortSpeedLimit> IngressPortSpeedLimits { get; } =
            new ObservableCollection<PortSpeedLimit>();

        public ObservableCollection<PortSpeedLimit> EgressPortSpeedLimits { get; } =
            new ObservableCollection<PortSpeedLimit>();

        private bool m_enabled;
        public bool Enabled
        {
            get { return m_enabled; }
            set {


                // Only a change from enabled to disabled on a port whose link is up prompts; any
                // other assignment is stored and raised directly.
                if (value != m_enabled && IsLinkUp && !value)
                {
                    IDialogService ds = ServiceLocator.Current.GetInstance<IDialogService>();

                    MessageBoxResult result = ds.MessageBox("You are about to disable a used port. Do you you want to proceed?", "Warning",
                        MessageBoxButton.YesNo, MessageBoxResult.No, MessageBoxImage.Warning);

                    
                    // Answering No leaves m_enabled true and raises no change notification.
                    if (result == MessageBoxResult.Yes) {
                        m_enabled = false;
                        RaisePropertyChanged(nameof(Enabled));
                    }
                }
                else {
                    m_enabled = value;
                    RaisePropertyChanged(nameof(Enabled));
                }
                
            }
        } 
        public bool IsLinkUp {
            get => m_isLinkUp;
            private set {
                if (m_isLinkUp == value) return;
                m_isLinkUp = value;
                RaisePropertyChanged(nameof(IsLinkUp));
            }
        } 

        public String ParentPortDescription {
            get {
                if (!IsAggregated)
                    return "";

                return $"Part of aggregate {m_aggregatingParentPort}";
            }
        }

        public PortSpeedLimit IngressLimit {
            set {
                // Equality is by rate, not by reference: 1000 Mbps matches a stored 1 Gbps, and
                // the setter returns without notifying.
                if (Equals(m_ingressLimit, value))
                    return;
                // Swaps the value for the equal entry in the preset list when one exists, so the
                // stored limit is the same instance the list holds; otherwise the value is kept as
                // given.
                m_ingressLimit = UsePresetIfAvailable(value, IngressPortSpeedLimits);
                // HasIngressPortSpeedLimit depends on IngressLimit, so it is raised too; the
                // egress setter has no such companion.
                RaisePropertyChanged(nameof(HasIngressPortSpeedLimit));
                RaisePropertyChanged(nameof(IngressLimit));
            }
            get { return m_ingressLimit; }
        }

        public PortSpeedLimit EgressLimit {
            set {
                if (Equals(m_egressLimit, value))
                    return;
                m_egressLimit = UsePresetIfAvailable(value, EgressPortSpeedLimits);
                RaisePropertyChanged(nameof(EgressLimit));
            }
            get { return m_egressLimit; }
        }

        private PortSpeedLimit UsePresetIfAvailable(PortSpeedLimit value,
            ObservableCollection<PortSpeedLimit> presets) {
            // IndexOf uses the limit types' Equals, so a match means the same limit type with an
            // equal rate.
            int index = presets.IndexOf(value);
            if (index < 0)
                return value;
            return presets[index];
        }

        public string Speed {
            get { return m_speed; }
            set {
                // The comparison is ordinal and case-sensitive, so "Auto" and "auto" count as
                // different values here.
                if (String.Equals(m_speed, value, StringComparison.Ordinal))
                    return;
                m_speed = value;
                RaisePropertyChanged(nameof(CurrentPortSpeedLimit));
                RaisePropertyChanged(nameof(MaxPortSpeedLimit));
                RaisePropertyChanged(nameof(Speed));
                // The presets depend on CurrentPortSpeedLimit, so both lists are rebuilt after
                // m_speed changes. For example, going from "auto" on a gigabit port to "10-full"
                // removes the 16 to 512 Mbps presets, and a selected 64 Mbps limit falls back to
                // no limit unless it was the original value.
                UpdateIngressPresets();
                UpdateEgressPresets();
                RaisePropertyChanged(() => IngressPortSpeedLimits);
                RaisePropertyChanged(() => EgressPortSpeedLimits);
            }
        }

        public BitRatePortSpeedLimit CurrentPortSpeedLimit {
            get {
                // Half and full duplex map to the same rate. Any string not listed, such as a
                // device-specific speed on a "NO" port, counts as 1 Gbps.
                switch (m_speed) {
                    case "auto":
                        return m_maxPortSpeedLimit;
                    case "10-half":
                        return new BitRatePortSpeedLimit(10, BitRateUnit.MegaBitsPerSecond);
                    case "10-full":
                        return new BitRatePortSpeedLimit(10, BitRateUnit.MegaBitsPerSecond);
                    case "100-half":
                        return new BitRatePortSpeedLimit(100, BitRateUnit.MegaBitsPerSecond);
                    case "100-full":
                        return new BitRatePortSpeedLimit(100, BitRateUnit.MegaBitsPerSecond);
                    case "1000-half":
                        return new BitRatePortSpeedLimit(1, BitRateUnit.GigaBitsPerSecond);
                    case "1000-full":
                        return new BitRatePortSpeedLimit(1, BitRateUnit.GigaBitsPerSecond);
                    default:
                        return new BitRatePortSpeedLimit(1, BitRateUnit.GigaBitsPerSecond);
                }
            }
        }

        public BitRatePortSpeedLimit MaxPortSpeedLimit => m_maxPortSpeedLimit;

        private void UpdateIngressPresets() {
            // The previous selection is captured before Clear so it can be reselected afterward.
            PortSpeedLimit oldValue = m_ingressLimit;
            var noLimit = new NoSpeedLimit();
            IngressPortSpeedLimits.Clear();
            IngressPortSpeedLimits.Add(noLimit);
            IngressPortSpeedLimits.Add(new BitRatePortSpeedLimit(64, BitRateUnit.KiloBitsPerSecond));
            IngressPortSpeedLimits.Add(new BitRatePortSpeedLimit(128, BitRateUnit.KiloBitsPerSecond));
            IngressPortSpeedLimits.Add(new BitRatePortSpeedLimit(256, BitRateUnit.KiloBitsPerSecond));
            IngressPortSpeedLimits.Add(new BitRatePortSpeedLimit(512, BitRateUnit.KiloBitsPerSecond));
            IngressPortSpeedLimits.Add(new BitRatePortSpeedLimit(1, BitRateUnit.MegaBitsPerSecond));
            IngressPortSpeedLimits.Add(new BitRatePortSpeedLimit(2, BitRateUnit.MegaBitsPerSecond));
            IngressPortSpeedLimits.Add(new BitRatePortSpeedLimit(4, BitRateUnit.MegaBitsPerSecond));
            IngressPortSpeedLimits.Add(new BitRatePortSpeedLimit(8, BitRateUnit.MegaBitsPerSecond));
            // The 16 to 512 Mbps presets are all added for a gigabit current rate. For a megabit
            // rate, only those strictly below it are added: 100 Mbps gives 16, 32 and 64, while 10
            // Mbps or any kbps rate gives none.
            BitRatePortSpeedLimit current = CurrentPortSpeedLimit;
            foreach (uint limit in new uint[] { 16, 32, 64, 128, 256, 512 }) {
                if (current.Unit == BitRateUnit.GigaBitsPerSecond ||
                    (current.Unit == BitRateUnit.MegaBitsPerSecond && current.Speed > limit))
                    IngressPortSpeedLimits.Add(new BitRatePortSpeedLimit(limit, BitRateUnit.MegaBitsPerSecond));
            }
            // Keeps the constructor's limit selectable even when it matches no preset, appending
            // it after them.
            int index = IngressPortSpeedLimits.IndexOf(m_originalIngressLimit);
            if (index < 0)
                IngressPortSpeedLimits.Add(m_originalIngressLimit);
            int oldIndex = IngressPortSpeedLimits.IndexOf(oldValue);
            // Reselects an entry equal to the previous limit, otherwise the no-limit entry created
            // in this call. The property setter returns early when the found entry equals the
            // current value.
            IngressLimit = oldIndex >= 0 ? IngressPortSpeedLimits[oldIndex] : noLimit;
        }

        private void UpdateEgressPresets() {
            // Built the same way as the ingress list, with the same speed-dependent megabit
            // presets.
            PortSpeedLimit oldValue = m_egressLimit;
            var noLimit = new NoSpeedLimit();
            EgressPortSpeedLimits.Clear();
            EgressPortSpeedLimits.Add(noLimit);
            EgressPortSpeedLimits.Add(new BitRatePortSpeedLimit(64, BitRateUnit.KiloBitsPerSecond));
            EgressPortSpeedLimits.Add(new BitRatePortSpeedLimit(128, BitRateUnit.KiloBitsPerSecond));
            EgressPortSpeedLimits.Add(new BitRatePortSpeedLimit(256, BitRateUnit.KiloBitsPerSecond));
            EgressPortSpeedLimits.Add(new BitRatePortSpeedLimit(512, BitRateUnit.KiloBitsPerSecond));
            EgressPortSpeedLimits.Add(new BitRatePortSpeedLimit(1, BitRateUnit.MegaBitsPerSecond));
            EgressPortSpeedLimits.Add(new BitRatePortSpeedLimit(2, BitRateUnit.MegaBitsPerSecond));
            EgressPortSpeedLimits.Add(new BitRatePortSpeedLimit(4, BitRateUnit.MegaBitsPerSecond));
            EgressPortSpeedLimits.Add(new BitRatePortSpeedLimit(8, BitRateUnit.MegaBitsPerSecond));
            BitRatePortSpeedLimit current = CurrentPortSpeedLimit;
            foreach (uint limit in new uint[] { 16, 32, 64, 128, 256, 512 }) {
                if (current.Unit == BitRateUnit.GigaBitsPerSecond ||
                    (current.Unit == BitRateUnit.MegaBitsPerSecond && current.Speed > limit))
                    EgressPortSpeedLimits.Add(new BitRatePortSpeedLimit(limit, BitRateUnit.MegaBitsPerSecond));
            }
            // The frame-rate presets come next and do not depend on speed. They never equal a
            // bit-rate limit, since Equals requires the same type.
            EgressPortSpeedLimits.Add(new FrameRatePortSpeedLimit(7700, FrameRateUnit.FramesPerSecond));
            EgressPortSpeedLimits.Add(new FrameRatePortSpeedLimit(10, FrameRateUnit.KiloFramesPerSecond));
            EgressPortSpeedLimits.Add(new FrameRatePortSpeedLimit(20, FrameRateUnit.KiloFramesPerSecond));
            EgressPortSpeedLimits.Add(new FrameRatePortSpeedLimit(40, FrameRateUnit.KiloFramesPerSecond));
            EgressPortSpeedLimits.Add(new FrameRatePortSpeedLimit(100, FrameRateUnit.KiloFramesPerSecond));
            EgressPortSpeedLimits.Add(new FrameRatePortSpeedLimit(500, FrameRateUnit.KiloFramesPerSecond));
            EgressPortSpeedLimits.Add(new FrameRatePortSpeedLimit(1, FrameRateUnit.MegaFramesPerSecond));
            int index = EgressPortSpeedLimits.IndexOf(m_originalEgressLimit);
            if (index < 0)
                EgressPortSpeedLimits.Add(m_originalEgressLimit);
            int oldIndex = EgressPortSpeedLimits.IndexOf(oldValue);
            EgressLimit = oldIndex >= 0 ? EgressPortSpeedLimits[oldIndex] : noLimit;
        }

        /// <summary>
        /// The four match flags are plain notifying properties, raised only when the value actually
        /// changes.
        /// </summary>
        public bool MatchAllPackets {
            set {
                if (m_matchAllPackets == value)
                    return;
                m_matchAllPackets = value;
                RaisePropertyChanged(nameof(MatchAllPackets));
            } get { return m_matchAllPackets; }
        }

        public bool MatchBroadcastPackets {
            set {
                if (m_matchBroadcastPackets == value)
                    return;
                m_matchBroadcastPackets = value;
                RaisePropertyChanged(nameof(MatchBroadcastPackets));
            } get { return m_matchBroadcastPackets; }
        }

        public bool MatchMulticastPackets {
            set {
                if (m_matchMulticastPackets == value)
                    return;
                m_matchMulticastPackets = value;
                RaisePropertyChanged(nameof(MatchMulticastPackets));
            } get { return m_matchMulticastPackets; }
        }

        public bool MatchUnknownUnicastPackets {
            set {
                if (m_matchUnknownUnicastPackets == value)
                    return;
                m_matchUnknownUnicastPackets = value;
                RaisePropertyChanged(nameof(MatchUnknownUnicastPackets));
            } get { return m_matchUnknownUnicastPackets; }
        }

        /// <summary>
        /// True for any selected limit other than the no-limit kind, whether bit-rate or
        /// frame-rate.
        /// </summary>
        public bool HasIngressPortSpeedLimit => !(IngressLimit is NoSpeedLimit);
    }
}
