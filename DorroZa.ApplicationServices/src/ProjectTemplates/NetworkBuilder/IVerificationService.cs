/*
 * Declares verifying a project against a template match result with an SNMP read community. It
 * reports progress text through a callback, can be cancelled and returns its outcome as a string.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using DorroZa.ApplicationServices.ProjectTemplates.NetworkBuilder.Internal;
using DorroZa.Models;

namespace DorroZa.ApplicationServices.ProjectTemplates.NetworkBuilder
{
    public interface IVerificationService
    {
        Task<string> VerifyAsync(
            IProject project, 
            MatchResult matchResult, 
            string snmpReadCommunity, 
            Action<string> statusCallback, 
            CancellationToken cancellationToken);
    }
}
