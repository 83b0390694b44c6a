/*
 * Declares looking up organizations by a MAC wildcard string or by a full MAC address.
 */
using System.Collections.Generic;
using DorroZa.Common;

namespace DorroZa.Services
{
    public interface IOuiDatabase
    {
        IEnumerable<string> LookupOrganization(string macWildCard);

        IEnumerable<string> LookupOrganization(MacAddress macAddress);
    }
}
