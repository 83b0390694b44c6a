/*
 * Changes a device's LAN address and netmask by loading its interface settings form, overwriting
 * two fields and posting the form back, so every other setting keeps the value the device
 * reported.
 */
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace DorroZa.Services.Talrono
{
    public class AddressService : IAddressService
    {
        public AddressService(IWebService webService)
        {
            if (webService == null)
                throw new ArgumentNullException("webService");

            m_webService = webService;
        }

        #region IAddressService Members

        public async Task SetAddressAsync(IDeviceReference device, IPAddress newIPAddress, IPAddress newNetmask, CancellationToken cancellationToken)
        {
            string[] requiredFields = { "ifm", "iip", "inm", "mtu", "dhen", "dhst", "dhed", "dhde", "dhma", "subm-a" };

            var form = await m_webService.LoadForm(device, "/config/ifaces-lan.asp", "system", cancellationToken);
            // GetAndValidateFormValues checks the listed fields against the loaded form. Only iip
            // and inm are changed below; the rest are sent back as loaded.
            var fieldsAndValues = m_webService.GetAndValidateFormValues(form, requiredFields);

            fieldsAndValues["iip"] = newIPAddress.ToString();
            fieldsAndValues["inm"] = newNetmask.ToString();

            await m_webService.PostValuesAsync(device, "/config/ifaces-lan.asp", fieldsAndValues, cancellationToken);
        }

        #endregion

        private readonly IWebService m_webService;
    }
}
