/*
 * Wraps one vendor device node as an editable SNMP settings row. Identity values are read straight
 * from the node, while the SNMP flag, three community strings and three trap hosts are held
 * locally and validated through IDataErrorInfo. Each validated setter stores the new value and
 * raises notifications for "Item" and for its own name; the indexer then checks that field with
 * DorroZaValidate. The factory builds one such view model per node passed to it.
 */
using DorroZa.Common;
using DorroZa.Models.PhysicalNetwork;
using System;
using System.ComponentModel;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Configuration.Snmp
{
    public class DeviceViewModel : WeViewModelBase, IDataErrorInfo, IDeviceViewModel
    {
        /// <summary>
        /// Backing values for the editable settings; they start as false or null and this class
        /// never fills them from OriginalNode.
        /// </summary>
        private bool snmpEnabled;
        private string readCommunity;
        private string writeCommunity;
        private string trapCommunity;
        private string trapHost1;
        private string trapHost2;
        private string trapHost3;

        public DeviceViewModel(IVendorDeviceNode node)
        {
            // Rejecting null here matters because the identity properties and
            // SupportsThirdTrapHost dereference OriginalNode without further checks.
            if (node == null) throw new ArgumentNullException(nameof(node));
            OriginalNode = node;
        }

        public IVendorDeviceNode OriginalNode { get; }

        public string Error
        {
            get
            {
                // The object-level error is always empty; every message comes per property from
                // the indexer.
                return "";
            }
        }

        public string this[string name]
        {
            get
            {
                // Null means no error; names with no rule below, such as "SnmpEnabled" or
                // "Hostname", fall through and also return null.
                string result = null;

                if (name == "ReadCommunity")
                {
                    // The three community checks pass true in the same way, and a failing value
                    // yields that property's own message.
                    if (!DorroZaValidate.SnmpCommunity(this.ReadCommunity, true))
                    { result = "Invalid Read Community."; }
                }

                if (name == "WriteCommunity")
                {
                    if (!DorroZaValidate.SnmpCommunity(this.WriteCommunity, true))
                        result = "Invalid Write Community.";
                }

                // Only the trap community and trap host checks are chained with else-if, but the
                // names are distinct, so at most one branch matches in any case.
                if (name == "TrapCommunity")
                {
                    if (!DorroZaValidate.SnmpCommunity(this.TrapCommunity, true))
                        result = "Invalid Trap Community.";
                }
                else if (name == "TrapHost1")
                {
                    // Trap hosts are checked as IP address strings, and all three share the same
                    // message.
                    if (!DorroZaValidate.IPAddressString(this.TrapHost1, true))
                        result = "Invalid IP Address.";
                }
                else if (name == "TrapHost2")
                {
                    if (!DorroZaValidate.IPAddressString(this.TrapHost2, true))
                        result = "Invalid IP Address.";
                }
                else if (name == "TrapHost3")
                {
                    if (!DorroZaValidate.IPAddressString(this.TrapHost3, true))
                        result = "Invalid IP Address.";
                }

                return result;
            }
        }

        /// <summary>
        /// These are pass-through reads from the node, with the address formatted by ToString on
        /// each access; no change notification is raised for them.
        /// </summary>
        public string IpAddress { get { return OriginalNode.IPAddress.ToString(); } }
        public string Hostname { get { return OriginalNode.Hostname; } }
        public string Location { get { return OriginalNode.Location; } }

        public bool SnmpEnabled
        {
            get { return snmpEnabled; }

            set
            {
                // An unchanged value returns early, so no notification fires. Only the property's
                // own name is raised, because the indexer has no rule for this flag.
                if (snmpEnabled == value) return;

                snmpEnabled = value;
                RaisePropertyChanged("SnmpEnabled");
            }
        }

        public string ReadCommunity
        {
            get { return readCommunity; }

            set
            {
                // The ordinal comparison is exact and case-sensitive, so "public" to "Public"
                // counts as a change and notifies, while null to null returns early.
                if (String.Equals(readCommunity, value, StringComparison.Ordinal)) return;

                readCommunity = value;
                // Both notifications are raised after the field is stored, so listeners on either
                // name read the new value. The next five setters follow the same order.
                RaisePropertyChanged("Item");
                RaisePropertyChanged("ReadCommunity");
            }
        }

        public string WriteCommunity
        {
            get { return writeCommunity; }

            set
            {
                if (String.Equals(writeCommunity, value, StringComparison.Ordinal)) return;

                writeCommunity = value;
                RaisePropertyChanged("Item");
                RaisePropertyChanged("WriteCommunity");
            }
        }

        public string TrapCommunity
        {
            get { return trapCommunity; }

            set
            {
                if (String.Equals(trapCommunity, value, StringComparison.Ordinal)) return;

                trapCommunity = value;
                RaisePropertyChanged("Item");
                RaisePropertyChanged("TrapCommunity");
            }
        }

        public string TrapHost1
        {
            get { return trapHost1; }

            set
            {
                if (String.Equals(trapHost1, value, StringComparison.Ordinal)) return;

                trapHost1 = value;
                RaisePropertyChanged("Item");
                RaisePropertyChanged("TrapHost1");
            }
        }

        public string TrapHost2
        {
            get { return trapHost2; }

            set
            {
                if (String.Equals(trapHost2, value, StringComparison.Ordinal)) return;

                trapHost2 = value;
                RaisePropertyChanged("Item");
                RaisePropertyChanged("TrapHost2");
            }
        }

        public string TrapHost3
        {
            get { return trapHost3; }

            set
            {
                if (String.Equals(trapHost3, value, StringComparison.Ordinal)) return;

                trapHost3 = value;
                RaisePropertyChanged("Item");
                RaisePropertyChanged("TrapHost3");
            }
        }

        /// <summary>
        /// Computed on every read by asking the node's firmware version whether it Fullfills
        /// version 4.17.0; this class raises no notification for it.
        /// </summary>
        public bool SupportsThirdTrapHost { get { return OriginalNode.FirmwareVersion.Fullfills(new DorroZa.Common.Version(4, 17, 0)); } }
    }

    public class DeviceViewModelFactory : IDeviceViewModelFactory
    {
        /// <summary>
        /// Each call returns a new instance, and a null node fails in the DeviceViewModel
        /// constructor with ArgumentNullException.
        /// </summary>
        public IDeviceViewModel Create(IVendorDeviceNode networkNode)
        {
            return new DeviceViewModel(networkNode);
        }
    }
}
