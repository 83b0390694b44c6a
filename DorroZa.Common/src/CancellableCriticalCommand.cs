/*
 * A cancellable command that also carries required text describing its criticality. A null
 * description is rejected at construction.
 */
using System;
using System.Threading;

namespace DorroZa.Common
{
    public abstract class CancellableCriticalCommand : CancellableCommand, ICriticalCommand
    {
        protected CancellableCriticalCommand(CancellationToken externalCancellationToken, string description) : base(externalCancellationToken)
        {
            if (description == null)
            {
                throw new ArgumentNullException(nameof(description));
            }

            DescriptionOfCriticality = description;
        }

        public string DescriptionOfCriticality { get; }
    }
}
