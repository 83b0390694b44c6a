/*
 * Holds a fixed record of one network adapter: its CIDR addresses, name, description and MAC
 * address, all of which must be non-null at construction. The addresses are copied into a sorted
 * set, so duplicates collapse and the enumeration order does not depend on the input order.
 * Equality and hashing compare the name, the description and the address set, and do not look at
 * the MAC address.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using DorroZa.Common;

namespace DorroZa.Models.PhysicalNetwork
{

    #region Classes

    public class NetworkAdapter : INetworkAdapter
    {
        #region Fields
        /// <summary>
        /// A sorted, duplicate-free copy of the constructor's addresses. Because the order is
        /// fixed, the order-sensitive fold in GetHashCode gives the same value for equal sets.
        /// </summary>
        private readonly SortedSet<CidrAddress> m_addresses;
        #endregion
        #region Public Constructors
        public NetworkAdapter(IEnumerable<CidrAddress> addresses, string name, string description,
            MacAddress macAddress)
        {
            if (addresses == null)
            {
                throw new ArgumentNullException(nameof(addresses));
            }

            if (name == null)
            {
                throw new ArgumentNullException(nameof(name));
            }

            if (description == null)
            {
                throw new ArgumentNullException(nameof(description));
            }

            if (macAddress == null)
            {
                throw new ArgumentNullException(nameof(macAddress));
            }

            m_addresses = new SortedSet<CidrAddress>(addresses);
            Name = name;
            Description = description;
            MacAddress = macAddress;
        }

        #endregion
        #region Public Methods
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(this, obj))
            {
                return true;
            }
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }
            var other = (NetworkAdapter)obj;
            // The sets are equal when their counts match and every address here is also in the
            // other set; for duplicate-free sets this is set equality.
            return Name == other.Name && Description == other.Description &&
                   m_addresses.Count == other.m_addresses.Count &&
                   m_addresses.All(addr => other.m_addresses.Contains(addr));
        }

        public override int GetHashCode()
        {
            unchecked
            {
                return (m_addresses.Aggregate(0, (current, address) => current * 397 ^ address.GetHashCode()) * 397 ^
                        Name.GetHashCode()) * 397 ^ Description.GetHashCode();
            }
        }
        #endregion

        #region Public Properties

        public IEnumerable<CidrAddress> CidrAddresses => m_addresses;

        public string Name { get; }

        public string Description { get; }

        public MacAddress MacAddress { get; }

        #endregion

    }

    #endregion

}
