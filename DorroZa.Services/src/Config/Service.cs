/*
 * Routes reading and writing of a device's running configuration to one of three platform
 * services, chosen by the device model and firmware version. Both methods check in the same order.
 * A vendor device whose firmware fulfils Version5 goes to the 5X service, any other vendor device
 * goes to the 4X service, a Talrono model goes to the Talrono service, and anything else throws.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using log4net;
using DorroZa.Common;
using VendorBranding;
using DorroZa.Services.TaldeVik;
using DorroZa.Services.Talrono;

namespace DorroZa.Services.Config
{
    /// <summary>
    /// Provides running configurations.
    /// </summary>
    /// <remarks>
    /// Detects the type of device and uses a device specific service for processing.
    /// </remarks>
    public class Service : IService
    {
        private readonly IVendor m_vendor;
        private readonly ITaldeVik4XConfigService m_taldevik4XConfigService;
        private readonly ITaldeVik5XConfigService m_taldevik5XConfigService;
        private readonly IConfigService m_talronoConfigService;

        /// <summary>
        /// All four collaborators are required, and a null one throws at construction rather than
        /// at first use.
        /// </summary>
        public Service(
            IVendor vendor, 
            ITaldeVik4XConfigService taldevik4XConfigService, 
            ITaldeVik5XConfigService taldevik5XConfigService,
            IConfigService talronoConfigService)
        {
            if (vendor == null)
            {
                throw new ArgumentNullException(nameof(vendor));
            }

            if (taldevik4XConfigService == null)
            {
                throw new ArgumentNullException(nameof(taldevik4XConfigService));
            }

            if (taldevik5XConfigService == null)
            {
                throw new ArgumentNullException(nameof(taldevik5XConfigService));
            }

            if (talronoConfigService == null)
            {
                throw new ArgumentNullException(nameof(talronoConfigService));
            }

            m_vendor = vendor;           
            m_taldevik4XConfigService = taldevik4XConfigService;
            m_taldevik5XConfigService = taldevik5XConfigService;
            m_talronoConfigService = talronoConfigService;
        }

        /// <summary>
        /// Not async, so an unknown platform throws to the caller directly instead of returning a
        /// faulted task.
        /// </summary>
        public Task<byte[]> GetRunningConfigurationAsync(IDeviceReference deviceReference, CancellationToken cancellationToken)
        {
            // The 5X test must come first, because the plain vendor test below also matches 5.x
            // devices and would send them to the 4X service.
            if (m_vendor.Devices.IsVendorDevice(deviceReference.Model) && Is5X(deviceReference))
            {
                return m_taldevik5XConfigService.GetRunningConfigurationAsync(deviceReference, cancellationToken);
            }

            if (m_vendor.Devices.IsVendorDevice(deviceReference.Model))
            {
                return m_taldevik4XConfigService.GetRunningConfigurationAsync(deviceReference, cancellationToken);
            }

            if (m_vendor.Devices.IsTalrono(deviceReference.Model))
            {
                return m_talronoConfigService.GetRunningConfigurationAsync(deviceReference, cancellationToken);
            }

            // A model that is neither a vendor nor a Talrono device has no handler.
            throw new ArgumentException("Unknown device platform.");
        }

        /// <summary>
        /// Uses the same routing as the getter, so a device is written through the same service it
        /// is read from.
        /// </summary>
        public Task SetRunningConfigurationAsync(IDeviceReference deviceReference, byte[] configurationFileContents, CancellationToken cancellationToken)
        {
            if (m_vendor.Devices.IsVendorDevice(deviceReference.Model) && Is5X(deviceReference))
            {
                return m_taldevik5XConfigService.SetRunningConfigurationAsync(deviceReference, configurationFileContents, cancellationToken);
            }

            if (m_vendor.Devices.IsVendorDevice(deviceReference.Model))
            {
                return m_taldevik4XConfigService.SetRunningConfigurationAsync(deviceReference, configurationFileContents, cancellationToken);
            }

            if (m_vendor.Devices.IsTalrono(deviceReference.Model))
            {
                return m_talronoConfigService.SetRunningConfigurationAsync(deviceReference, configurationFileContents, cancellationToken);
            }

            throw new ArgumentException("Unknown device platform.");
        }

        /// <summary>
        /// A reference with no FirmwareVersion counts as not 5X, so a vendor device of unknown
        /// firmware is handled by the 4X service.
        /// </summary>
        private bool Is5X(IDeviceReference dr)
        {
            return dr.FirmwareVersion?.Fullfills(DorroZa.Common.Version.Version5) ?? false;
        }
    }
}
