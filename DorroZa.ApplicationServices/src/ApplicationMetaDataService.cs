using VendorBranding;
using DorroZa.Common;

namespace DorroZa.ApplicationServices
{
    /// <summary>
    /// Service that provides extra data about the application
    /// </summary>
    /// <remarks>
    /// This is specific to the particular build of the DorroZa software,
    /// which is why it's specific to the branding assembly.
    /// </remarks>
    public class ApplicationMetaDataService : IApplicationMetaDataService
    {
        /// <summary>
        /// Resolved once in the constructor from the branding assembly, so the pre-release flag
        /// reflects that assembly rather than the executing one.
        /// </summary>
        private readonly IAssemblyQuery m_vendorAssemblyQuery;

        /// <summary>
        /// Initializes a new instance of the <see cref="ApplicationMetaDataService"/> class.
        /// </summary>
        /// <param name="vendor">Vendor information.</param>
        /// <param name="assemblyQueryFactory">Factory for assembly query objects.</param>
        /// <exception cref="System.ArgumentNullException">
        /// Thrown when <paramref name="vendor"/> or <paramref name="assemblyQueryFactory"/> are null.
        /// </exception>
        public ApplicationMetaDataService(IVendor vendor, IAssemblyQueryFactory assemblyQueryFactory)
        {
            if (vendor == null) throw new System.ArgumentNullException("vendor");
            if (assemblyQueryFactory == null) throw new System.ArgumentNullException("assemblyQueryFactory");

            m_vendorAssemblyQuery = assemblyQueryFactory.Create(vendor.BrandingAssembly);
        }

        #region IApplicationMetaDataService implementation

        /// <summary>
        /// Whether this is prerelease software
        /// </summary>
        public bool IsPrereleaseSoftware
        {
            get
            {
                // Lower-cased first so that tags such as "RC1" or "Beta" are matched by the
                // lower-case checks below.
                string infoVersion = m_vendorAssemblyQuery.InformationalVersion.ToLower();

                // A plain substring test, so any informational version containing "rc", "alpha" or
                // "beta" anywhere counts as pre-release, for example "1.2.0-rc2" or "2.0-beta".
                return infoVersion.Contains("rc") || infoVersion.Contains("alpha") || infoVersion.Contains("beta");
            }
        }
        #endregion
    }
}
