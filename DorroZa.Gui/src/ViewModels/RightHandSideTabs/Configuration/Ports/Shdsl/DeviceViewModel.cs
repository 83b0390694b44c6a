/*
 * Wraps one vendor device node and its SHDSL status for editing. It builds a port view model for
 * each configured port and tracks whether PAF can be set and whether it is likely to be
 * unreliable. It reports unsaved changes against a stored baseline configuration. Port events for
 * role, link rate and dirty state are turned into this device's property notifications and
 * IsDirtyChanged. CommitChanges makes the current state the new baseline.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;

using JetBrains.Annotations;

using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;
using DorroZa.Services.TaldeVik.Shdsl;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Ports.Shdsl
{
    public class DeviceViewModel : WeViewModelBase, IDeviceViewModel
    {
        /// <summary>
        /// This is the baseline IsDirty compares the PAF flag against. CommitChanges replaces it.
        /// </summary>
        private DeviceConfiguration m_originalConfiguration;
        /// <summary>
        /// Keeps the chosen PAF value even while PAF is unavailable. The Paf getter hides it until
        /// the roles match again.
        /// </summary>
        private bool m_paf;
        private bool m_selected;

        public DeviceViewModel([NotNull] IVendorDeviceNode deviceNode, [NotNull] IPortViewModelFactory portViewModelFactory, [NotNull] Status status)
        {
            if (deviceNode == null)
                throw new ArgumentNullException("deviceNode");
            if (status == null)
                throw new ArgumentNullException("status");

            OriginalNode = deviceNode;
            m_originalConfiguration = status.Configuration;
            IsTurboCapable = status.Configuration.IsTurboCapable;

            // Only a PafCapableDeviceConfiguration carries a Paf flag. For other devices m_paf
            // stays false.
            DeviceSupportsPaf = status.Configuration is PafCapableDeviceConfiguration;
            if (DeviceSupportsPaf)
                m_paf = ((PafCapableDeviceConfiguration)status.Configuration).Paf;

            // Each port is built from one configured port entry, with its link state read from the
            // port status stored under the same key.
            Ports = new ObservableCollection<IPortViewModel>(
                status.Configuration.PortConfigurations.Select(
                    kvp => portViewModelFactory.Create(this, kvp.Key, kvp.Value, status.PortStatuses[kvp.Key].IsLinkUp))
            );
            foreach (var port in Ports)
            {
                // Role changes can alter whether PAF is available, so bindings are told to re-read
                // it and the values that depend on it.
                port.RoleChanged += model =>
                {
                    RaisePropertyChanged(() => IsPafAvailable);
                    RaisePropertyChanged(() => Paf);
                    RaisePropertyChanged(() => IsPafUnreliable);
                };
                port.LinkRateChanged += model =>
                {
                    // When PAF is unavailable, IsPafUnreliable is always false, so a link-rate
                    // change cannot alter it.
                    if (IsPafAvailable)
                        RaisePropertyChanged(() => IsPafUnreliable);
                };
                // Port dirty changes are forwarded as this device's IsDirtyChanged.
                port.IsDirtyChanged += _ => RaiseIsDirty();
            }
        }

        public IVendorDeviceNode OriginalNode { get; }

        public string IPAddress => OriginalNode.IPAddress.ToString();

        public string Netmask => OriginalNode.Netmask?.ToString() ?? "";

        public string Hostname => OriginalNode.Hostname;
        
        public string Location => OriginalNode.Location;

        public ObservableCollection<IPortViewModel> Ports { get; }

        public bool Paf
        {
            get
            {
                // With mixed port roles this reports false but leaves m_paf untouched.
                if (!IsPafAvailable)
                    return false;
                return m_paf;
            }
            set
            {
                // Assigning the current value is a no-op even when PAF is unavailable. Only an
                // actual change throws in that state.
                if (m_paf == value)
                    return;
                if (!IsPafAvailable)
                    throw new InvalidOperationException("IsPafAvailable must be true before setting this property.");

                if (m_paf != value)
                {
                    m_paf = value;
                    // Configuration and IsDirty both read Paf, so bindings on them are refreshed
                    // too.
                    RaisePropertyChanged(() => IsPafUnreliable);
                    RaisePropertyChanged(() => Configuration);
                    RaisePropertyChanged(() => IsDirty);
                    RaisePropertyChanged(() => Paf);
                    RaiseIsDirty();
                }
            }
        }

        /// <summary>
        /// PAF is offered only when every port is CO or every port is not.
        /// </summary>
        public bool IsPafAvailable => AllPortsHaveSameRole();

        public bool DeviceSupportsPaf { get; }

        public bool IsPafUnreliable
        {
            get
            {
                if (!IsPafAvailable || !Paf)
                    return false;
                // With all roles equal, this means no port is CO, and no unreliability is
                // reported.
                if (Ports.All(p => !p.IsCo))
                    return false;

                return AssessIfPafIsUnreliable();
            }
        }

        private bool AllPortsHaveSameRole()
        {
            // Single throws InvalidOperationException when Ports is empty, so a device needs at
            // least one port for the PAF properties.
            var shouldBeCo = Ports.Take(1).Single().IsCo;
            return Ports.Skip(1).All(p => p.IsCo == shouldBeCo);
        }

        private bool AssessIfPafIsUnreliable()
        {
            // While any port has no link rate yet, no warning is raised.
            if (Ports.Any(p => p.LinkRate == null))
                return false;

            // Distinct runtime types are compared. For example, one Auto port and one manual port
            // give two types, which counts as unreliable.
            var linkRates = Ports.Select(p => p.LinkRate.GetType()).Distinct().ToArray();
            if (linkRates.Length != 1)
                return true;

            var linkRateType = linkRates.Single();
            // Auto-negotiated rates on every port are not flagged.
            if (linkRateType == typeof(AutoLinkRate) || linkRateType == typeof(TurboAutoLinkRate))
                return false;

            // Any other single type is treated as manual. Cast throws if those rates are not
            // ManualLinkRate.
            var maxSpeed = Ports.Select(p => p.LinkRate).Cast<ManualLinkRate>().Max(r => r.KiloBitSpeed);
            var minSpeed = Ports.Select(p => p.LinkRate).Cast<ManualLinkRate>().Min(r => r.KiloBitSpeed);

            // Flags only a spread of more than four times. For example, a min of 1024 and a max of
            // 5696 gives 4096 < 5696, which is true; a max of exactly 4096 is not flagged.
            return minSpeed * 4 < maxSpeed;
        }

        public bool IsSelected
        {
            get { return m_selected; }
            set
            {
                if (m_selected == value)
                    return;

                m_selected = value;
                RaisePropertyChanged(() => IsSelected);
            }
        }

        public bool IsTurboCapable { get; }

        public IEnumerable<string> WarningMessages
        {
            get
            {
                // Yields at most one message.
                if (IsPafUnreliable)
                    yield return string.Format("{0} ({1}): PAF selected, but will be unreliable as link rates differ more than 4 times.", IPAddress,
                        Hostname);
            }
        }

        public DeviceConfiguration Configuration
        {
            get
            {
                // A new object is built on each read, so callers never share it with this view
                // model.
                var config = !DeviceSupportsPaf
                    ? new DeviceConfiguration()
                    : new PafCapableDeviceConfiguration {Paf = Paf};

                // Ports are keyed by name, so duplicate port names make ToDictionary throw
                // ArgumentException.
                config.PortConfigurations = Ports.ToDictionary(p => p.PortName, p => p.Configuration);
                return config;
            }
        }

        public bool IsDirty
        {
            get
            {
                // The PAF flag counts only when the baseline was PAF-capable. Otherwise only port
                // changes make the device dirty.
                var portConfiguration = m_originalConfiguration as PafCapableDeviceConfiguration;
                if (portConfiguration != null)
                {
                    if (Paf != portConfiguration.Paf)
                        return true;
                }

                return Ports.Any(p => p.IsDirty);
            }
        }

        public event Action<IDeviceViewModel> IsDirtyChanged;

        public void CommitChanges()
        {
            // The snapshot is taken from the current ports before they commit, so the baseline and
            // the ports agree afterwards.
            m_originalConfiguration = Configuration;
            foreach (var portViewModel in Ports.Where(p => p.IsDirty))
            {
                portViewModel.CommitChanges();
            }
            RaiseIsDirty();
        }

        private void RaiseIsDirty()
        {
            // The handler is copied first, so a subscriber removed between the null check and the
            // call cannot cause a NullReferenceException.
            var handler = IsDirtyChanged;
            if (handler != null)
                handler(this);
        }
    }
}
