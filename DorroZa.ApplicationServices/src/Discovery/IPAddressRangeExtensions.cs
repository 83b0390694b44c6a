using System.Net;
using DorroZa.Common;

namespace DorroZa.ApplicationServices.Discovery
{
    /// <summary>
    /// Membership test on a range without listing its addresses.
    /// </summary>
    internal static class IPAddressRangeExtensions
    {
        public static bool IsMember(this IPAddressRange range, IPAddress address)
        {
            return address != null && address.Compare(range.Start) >= 0 && address.Compare(range.End) <= 0;
        }
    }
}
