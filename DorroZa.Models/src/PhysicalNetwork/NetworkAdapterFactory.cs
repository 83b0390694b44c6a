/*
 * Creates network adapters by passing the arguments straight to the NetworkAdapter constructor, so
 * its null checks and address copying apply to every call.
 */
using System.Collections.Generic;

using DorroZa.Common;

namespace DorroZa.Models.PhysicalNetwork
{

    #region Classes

    public class NetworkAdapterFactory : INetworkAdapterFactory
    {
        #region Public Methods

        public INetworkAdapter Create(IEnumerable<CidrAddress> addresses, string name, string description, MacAddress macAddress)
        {
            return new NetworkAdapter(addresses, name, description, macAddress);
        }


        #endregion

    }
    #endregion

}
