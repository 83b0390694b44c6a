/*
 * Holds the MAC address wildcards seen on one switch port in an observable list, plus a text
 * summary counting the addresses per organization. Construction, AddNewAddress, Merge and the
 * Addresses setter each run EnsureSentinel, leaving a single sentinel entry at the end, and
 * rebuild the summary. The setter also hands port ownership from the old addresses to the new
 * ones. Organizations come from the OUI database via GetOrganization. Clone and Merge copy
 * addresses rather than share them, and Optimize replaces the list with OUI-reduced wildcards.
 */
using System.Collections.ObjectModel;
using System.Linq;
using JetBrains.Annotations;
using VendorBranding;
using DorroZa.Common;
using DorroZa.Services;
using ConnectionMode = DorroZa.Services.TaldeVik.Fdb.ConnectionMode;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Security.MacFilter
{
    public class Port : WeViewModelBase, IPort
    {
        public Port(IVendor vendor, ConnectionMode connectionMode, IOuiDatabase ouiDatabase, IAddressFactory addressFactory)
        {
            if (vendor == null) throw new System.ArgumentNullException(nameof(vendor));
            if (ouiDatabase == null) throw new System.ArgumentNullException(nameof(ouiDatabase));
            if (addressFactory == null) throw new System.ArgumentNullException(nameof(addressFactory));

            m_vendor = vendor;
            ConnectionMode = connectionMode;
            m_ouiDatabase = ouiDatabase;
            m_addressFactory = addressFactory;

            m_addresses = new ObservableCollection<IAddress>();

            EnsureSentinel();
            MakeSummary();

            IsEnabled = true;
        }

        private ObservableCollection<IAddress> m_addresses;
        private readonly IVendor m_vendor;
        private readonly IOuiDatabase m_ouiDatabase;
        private readonly IAddressFactory m_addressFactory;

        [NotNull]
        public ObservableCollection<IAddress> Addresses
        {
            set
            {
                // Setting the same collection does nothing; otherwise the old addresses lose their
                // Port link, each new address is pointed at this port, the sentinel is added or
                // moved to the end, and the summary is rebuilt before notifying.
                if (Equals(Addresses, value)) return;
                if (m_addresses != null)
                {
                    UnsetPortOwnership();
                }
                m_addresses = value;
                if (m_addresses != null)
                {
                    SetPortOwnership();
                }
                EnsureSentinel();
                MakeSummary();
                RaiseAllPropertiesChanged();
                RaisePropertyChanged(nameof(Addresses));
            }
            get
            {
                return m_addresses;
            }
        }

        [NotNull]
        public System.Collections.Generic.IEnumerable<IAddress> AddressesWithoutSentinel
        {
            get
            {
                // Sentinels are detected by type, so any IAddressSentinel is left out of duplicate
                // checks, merges, the summary and optimization.
                return m_addresses.Where(a => !(a is IAddressSentinel));
            }
        }

        public void AddNewAddress(MacAddressWildcard wildcard)
        {
            // Exact-match check: an equal wildcard already present means nothing is added, while a
            // narrower or wider wildcard is still accepted.
            if (AddressesWithoutSentinel.All(a => !a.Mac.Equals(wildcard)))
            {
                IAddress newAddress = m_addressFactory.Create();
                newAddress.Mac = wildcard;
                newAddress.Organization = GetOrganization(wildcard);
                newAddress.Port = this;
                // Add appends after the sentinel; EnsureSentinel then moves the sentinel back to
                // the end.
                Addresses.Add(newAddress);
                EnsureSentinel();
                MakeSummary();
            }
        }

        private string GetOrganization(MacAddressWildcard macAddressWildcard)
        {
            // Returns a fixed marker for wildcards without an OUI prefix; otherwise every
            // organization found for the prefix, joined with ", ", or another marker when the
            // lookup yields none.
            if (!macAddressWildcard.HasOuiPrefix)
                return "<No OUI present>";
            MacAddress representative = macAddressWildcard.OuiAddress;
            var organization = string.Join(", ", m_ouiDatabase.LookupOrganization(representative.OuiAddress));
            return organization.Length == 0 ? "<Unknown OUI>" : organization;
        }

        private void UnsetPortOwnership()
        {
            foreach (IAddress address in m_addresses)
            {
                address.Port = null;
            }
        }

        private void SetPortOwnership()
        {
            foreach (IAddress address in m_addresses)
            {
                address.Port = this;
            }
        }

        private SingleTaldeVikPortName m_portName;

        public SingleTaldeVikPortName PortName
        {
            set
            {
                if (Equals(m_portName, value)) return;
                m_portName = value;
                RaisePropertyChanged("PortName");
            }
            get => m_portName;
        }

        public bool IsDevice => false;

        private string m_summary;

        [CanBeNull]
        public string Summary
        {
            get
            {
                return m_summary;
            }
            private set
            {
                if (string.Equals(m_summary, value, System.StringComparison.Ordinal)) return;
                m_summary = value;
                RaisePropertyChanged(nameof(Summary));
            }
        }

        public bool IsTrunk => ConnectionMode == ConnectionMode.Trunk;
        public bool IsAccess => ConnectionMode == ConnectionMode.Access;
        public bool IsUnused => ConnectionMode == ConnectionMode.Unused;
        public ConnectionMode ConnectionMode { get; }

        private bool m_isEnabled;
        public bool IsEnabled
        {
            get => m_isEnabled;
            set
            {
                if (m_isEnabled == value) return;
                m_isEnabled = value;
                RaisePropertyChanged(nameof(IsEnabled));
            }
        }

        private void EnsureSentinel()
        {
            // Keeps exactly one sentinel, in last place: with none a new one owned by this port is
            // added, a single one is moved to the end if needed, and with several only the first
            // is kept and moved. E.g. [S, A, B] becomes [A, B, S].
            IAddress[] sentinelAddresses = m_addresses.Where(a => a is IAddressSentinel).ToArray();
            if (sentinelAddresses.Length == 0)
                m_addresses.Add(new AddressSentinel(m_vendor) {Port = this});
            else if (sentinelAddresses.Length == 1)
            {
                int sentinelPosition = m_addresses.IndexOf(sentinelAddresses[0]);
                if (sentinelPosition != m_addresses.Count - 1)
                {
                    m_addresses.Move(sentinelPosition, m_addresses.Count - 1);
                }
            }
            else
            {
                foreach (IAddress sentinel in sentinelAddresses.Skip(1))
                {
                    m_addresses.Remove(sentinel);
                }
                int sentinelPosition = m_addresses.IndexOf(sentinelAddresses[0]);
                if (sentinelPosition != m_addresses.Count - 1)
                {
                    m_addresses.Move(sentinelPosition, m_addresses.Count - 1);
                }
            }
        }

        private void MakeSummary()
        {
            // Groups by organization in order of first appearance; e.g. organizations X, X, Y give
            // "X (2), Y", and a port with no addresses gets an empty string.
            var summaries = from a in AddressesWithoutSentinel
                group a by a.Organization
                into g
                select g.Count() == 1 ? g.Key : string.Format("{0} ({1})", g.Key, g.Count());
            Summary = string.Join(", ", summaries);
        }

        /// <summary>
        /// The initializer runs after the constructor has built a list with its own sentinel, so
        /// the Addresses setter swaps that list for the clones and then runs EnsureSentinel over
        /// them.
        /// </summary>
        public IPort Clone()
            => new Port(m_vendor, ConnectionMode, m_ouiDatabase, m_addressFactory)
            {
                PortName = PortName,
                Addresses = new ObservableCollection<IAddress>(Addresses.Select(a => a.Clone())),
                IsEnabled = IsEnabled
            };

        public void Merge(IPort port)
        {
            var needToMakeSummary = false;
            foreach (IAddress address in port.AddressesWithoutSentinel)
            {
                // Uses Includes rather than equality, so an incoming address already covered by an
                // existing wildcard is skipped; only uncovered ones are cloned in.
                if (!AddressesWithoutSentinel.Any(a => a.Mac.Includes(address.Mac)))
                {
                    m_addresses.Add(address.Clone());
                    needToMakeSummary = true;
                }
            }
            // The enabled state is taken from the incoming port whether or not any addresses were
            // added.
            IsEnabled = port.IsEnabled;
            if (needToMakeSummary)
            {
                MakeSummary();
                // MakeSummary only notifies when the text changes; this raises Summary again
                // regardless.
                this.RaisePropertyChanged(() => Summary);
                // Added addresses went in after the sentinel, so it must be moved back to the end.
                EnsureSentinel();
            }
        }

        public void Optimize()
        {
            // Replaces the non-sentinel addresses with the wildcards OuiOptimize returns, each a
            // fresh address with its organization looked up; assigning through the setter sets
            // their Port, clears the old addresses' Port link and re-adds a sentinel.
            var addresses =
                MacAddressWildcard.OuiOptimize(AddressesWithoutSentinel.Select(a => a.Mac))
                    .Select(
                        wildcard =>
                        {
                            IAddress address = m_addressFactory.Create();
                            address.Mac = wildcard;
                            address.Organization = GetOrganization(wildcard);
                            return address;
                        });
            Addresses = new ObservableCollection<IAddress>(addresses);
        }
    }
}
