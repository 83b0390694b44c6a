/*
 * Wraps one device node for the command-line tab. Address, hostname and location are read from the
 * node on every get. The last command output and a busy flag are held here and raise change
 * notifications only when their value really changes.
 */
using System;
using System.Net;
using DorroZa.Models.PhysicalNetwork;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Cli
{
    public class DeviceViewModel : WeViewModelBase, IDeviceViewModel
    {
        private string m_lastOutput;
        private bool m_isBusy;

        public DeviceViewModel(IVendorDeviceNode device)
        {
            if (device == null) throw new ArgumentNullException("device");

            Model = device;
        }        

        public IVendorDeviceNode Model { get; }

        public IPAddress Address => Model.IPAddress;

        public string Hostname => Model.Hostname;

        public string Location => Model.Location;

        public string LastOutput
        {
            get
            {
                return m_lastOutput;
            }
            set
            {
                // The comparison is ordinal and case-sensitive. Replacing "ok" with "OK" counts as
                // a change and notifies, while setting the same text again, or null over null,
                // does nothing.
                if (string.Equals(m_lastOutput, value, StringComparison.Ordinal))
                    return;

                m_lastOutput = value;
                RaisePropertyChanged("LastOutput");
            }
        }

        public bool IsBusy
        {
            get
            {
                return m_isBusy;
            }
            set
            {
                if (m_isBusy == value)
                    return;

                m_isBusy = value;
                RaisePropertyChanged("IsBusy");
            }
        }
    }
}
