using System;
using System.Collections.Generic;
using System.Linq;
using DorroZa.Services.TaldeVik.Security;

namespace DorroZa.Commands
{
    /// <summary>
    /// Represents the desired TaldeVik management settings.
    /// </summary>
    public class ManagementPolicy
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ManagementPolicy"/> class.
        /// </summary>
        /// <param name="resetPassword">Indicates whether the admin password of the device should be rest to the factory defaults.</param>
        /// <param name="adminPassword">The new admin password to set.</param>
        /// <param name="insecureProtocols">The insecure management protocols to disable.</param>
        public ManagementPolicy(bool resetPassword, string adminPassword, IEnumerable<InsecureProtocol> insecureProtocols)
        {
            // Only the protocol list is checked; a null admin password is accepted and stored as
            // is.
            if (insecureProtocols == null)
            {
                throw new ArgumentNullException(nameof(insecureProtocols));
            }

            ResetPassword = resetPassword;
            AdminPassword = adminPassword;
            // The list is materialised once so later changes to the caller's sequence do not
            // affect the policy, and a lazy query is not re-run.
            InsecureProtocols = insecureProtocols.ToList();
        }

        /// <summary>
        /// Gets the insecure management protocols to disable.
        /// </summary>
        public IList<InsecureProtocol> InsecureProtocols { get; }

        /// <summary>
        /// Gets the admin password to set.
        /// </summary>
        public string AdminPassword { get; }

        /// <summary>
        /// Gets a value indicating whether password should be reset.
        /// </summary>
        public bool ResetPassword { get; }
    }
}
