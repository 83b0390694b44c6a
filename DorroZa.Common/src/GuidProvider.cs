using System;

namespace DorroZa.Common
{
    /// <summary>
    /// Abstracts generation of <see cref="Guid"/>s from concrete code.
    /// </summary>
    public class GuidProvider : IGuidProvider
    {
        /// <summary>
        /// Represents <see cref="Guid.NewGuid"/>
        /// </summary>
        /// <returns>New globally unique identifier.</returns>
        public Guid NewGuid()
        {
            // Lets callers substitute a fixed identifier source in place of Guid.NewGuid.
            return Guid.NewGuid();
        }
    }
}
