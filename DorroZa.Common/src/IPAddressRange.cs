using System;
using System.Collections;
using System.Collections.Generic;
using System.Net;

namespace DorroZa.Common
{
    /// <summary>
    /// The IPv4 addresses from Start to End, both included, enumerated in order without being
    /// listed in memory. The two ends may be given in either order.
    /// </summary>
    public class IPAddressRange : IEnumerable<IPAddress>
    {
        public IPAddressRange(IPAddress start, IPAddress end)
        {
            if (start == null)
            {
                throw new ArgumentNullException(nameof(start));
            }
            if (end == null)
            {
                throw new ArgumentNullException(nameof(end));
            }
            var ordered = start.Compare(end) <= 0;
            Start = ordered ? start : end;
            End = ordered ? end : start;
        }

        public IPAddress Start { get; }

        public IPAddress End { get; }

        /// <summary>
        /// The number of addresses in the range, so a range of one address has length 1.
        /// </summary>
        public uint Length => (uint)(End.Compare(Start) + 1);

        public IEnumerator<IPAddress> GetEnumerator()
        {
            var address = Start;
            for (uint i = 0; i < Length; i++)
            {
                yield return address;
                address = address.Increment();
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
