/*
 * Creates Port view models for a given connection mode, supplying the vendor, OUI database and
 * address factory it received once and checked for null, so callers pass only the mode. Each
 * created port starts enabled, with an empty address list plus its sentinel entry.
 */
using VendorBranding;
using DorroZa.Services;
using DorroZa.Services.TaldeVik.Fdb;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Security.MacFilter
{
    public class PortFactory : IPortFactory
    {
        public PortFactory(IVendor vendor, IOuiDatabase ouiDatabase, IAddressFactory addressFactory)
        {
            if (vendor == null) throw new System.ArgumentNullException(nameof(vendor));
            if (ouiDatabase == null) throw new System.ArgumentNullException(nameof(ouiDatabase));
            if (addressFactory == null) throw new System.ArgumentNullException(nameof(addressFactory));
            m_vendor = vendor;
            m_ouiDatabase = ouiDatabase;
            m_addressFactory = addressFactory;
        }

        private readonly IVendor m_vendor;
        private readonly IOuiDatabase m_ouiDatabase;
        private readonly IAddressFactory m_addressFactory;

        public IPort Create(ConnectionMode connectionMode)
        {
            return new Port(m_vendor, connectionMode, m_ouiDatabase, m_addressFactory);
        }
    }
}
