/*
 * Creates new MAC filter address entries, and gives each one the vendor supplied at construction,
 * which must not be null.
 */
using GalaSoft.MvvmLight.CommandWpf;
using GalaSoft.MvvmLight.Messaging;
using VendorBranding;
using DorroZa.Common;
using DorroZa.Models;
using System;

namespace DorroZa.Gui.ViewModels.RightHandSideTabs.Security.MacFilter
{
    public class AddressFactory : IAddressFactory
    {
        private readonly IVendor m_vendor;

        public AddressFactory(IVendor vendor)
        {
            if (vendor == null) throw new ArgumentNullException("vendor");
            m_vendor = vendor;
        }

        public IAddress Create()
        {
            return new Address(m_vendor);
        }
    }
}
