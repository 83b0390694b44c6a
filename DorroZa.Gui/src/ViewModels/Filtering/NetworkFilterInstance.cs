/*
 * One network group in the filter tree. It stores its network address, and equality depends only
 * on that address, so UpdateFilterInstances keeps the existing item while the network stays the
 * same.
 */
using System;
using DorroZa.ApplicationServices.Filtering;
using DorroZa.Common;

namespace DorroZa.Gui.ViewModels.Filtering
{
    public class NetworkFilterInstance : Base
    {
        public NetworkFilterInstance(CidrAddress address, IFilterExpression filterExpression)
            :base(filterExpression)
        {
            if (address == null) throw new ArgumentNullException(nameof(address));
            if (filterExpression == null) throw new ArgumentNullException(nameof(filterExpression));

            NetworkAddress = address;
        }

        public CidrAddress NetworkAddress { get; }

        /// <summary>
        /// Requires the same runtime type and delegates to CidrAddress.Equals.
        /// </summary>
        public override bool Equals(Base obj)
        {
            if (this == obj) return true;
            if (obj == null) return false;
            if (obj.GetType() != GetType()) return false;
            return NetworkAddress.Equals(((NetworkFilterInstance) obj).NetworkAddress);
        }
    }
}
