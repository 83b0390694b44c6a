/*
 * Declares gathering the instruction items for a project from a template match result.
 */
using System.Collections.Generic;
using DorroZa.Models;

namespace DorroZa.ApplicationServices.ProjectTemplates.NetworkBuilder.Internal
{
    public interface IInstructionService
    {
        IEnumerable<InstructionItem> Gather(IProject project, MatchResult matchResult);
    }
}
