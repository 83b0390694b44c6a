/*
 * Collects the devices found by scans and merges later scan results into them, matching devices by
 * chassis ID, cloning unknown ones and merging known ones. It also tracks whether the results are
 * reliable and whether every device has LLDP enabled, and Optimize passes down to each device's
 * ports.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using DorroZa.Services;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Security.MacFilter
{
    public class ScanResults : WeViewModelBase, IScanResults
    {
        public ScanResults() : this(Enumerable.Empty<IDevice>())
        {
        }

        public ScanResults(IEnumerable<IDevice> devices)
        {
            if (devices == null) throw new System.ArgumentNullException(nameof(devices));

            Devices = new ObservableCollection<IDevice>(devices);
        }

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool m_areResultsReliable = true;

        public ObservableCollection<IDevice> Devices { get; }

        public bool IsEmpty => Devices.Count == 0;

        public bool AreResultsReliable
        {
            get { return m_areResultsReliable; }
            set
            {
                if (m_areResultsReliable == value) return;
                m_areResultsReliable = value;
                RaisePropertyChanged(nameof(AreResultsReliable));
            }
        }

        public void Merge(IScanResults scanResults)
        {
            foreach (var device in scanResults.Devices)
            {
                // Matching uses == on ChassisId; SingleOrDefault throws if two held devices match,
                // so each chassis ID must appear only once in Devices.
                var existingDevice = Devices.SingleOrDefault(d => d.ChassisId == device.ChassisId);
                if (existingDevice == null)
                {
                    Devices.Add(device.Clone());
                }
                else
                {
                    existingDevice.Merge(device);
                }
            }
            // The latest merge's reliability flag replaces the current one rather than being
            // combined with it.
            AreResultsReliable = scanResults.AreResultsReliable;
            // This value is computed from the devices and has no setter, so it is announced by
            // hand after a merge.
            this.RaisePropertyChanged(() => IsLldpEnabledOnAllDevices);
        }

        public void Optimize()
        {
            foreach (IDevice device in Devices)
            {
                device.Optimize();
            }
        }

        public bool IsLldpEnabledOnAllDevices
        {
            get
            {
                // True for an empty device list, since All over no items is true.
                return Devices.All(d => d.IsLldpEnabled);
            }
        }

        public void Clear()
        {
            AreResultsReliable = true;
            Devices.Clear();
            // Announces every property, which covers the computed IsEmpty and
            // IsLldpEnabledOnAllDevices after the list is emptied.
            RaiseAllPropertiesChanged();
        }
    }
}
