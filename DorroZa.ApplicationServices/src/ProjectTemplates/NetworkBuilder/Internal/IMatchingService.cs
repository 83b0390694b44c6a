/*
 * Declares matching a project against a project template, which produces a MatchResult.
 */
using DorroZa.Models;
using DorroZa.ApplicationServices.Discovery;
using DorroZa.Models.ProjectTemplates;

namespace DorroZa.ApplicationServices.ProjectTemplates.NetworkBuilder.Internal
{
    public interface IMatchingService
    {
        MatchResult Matches(IProject project, IProjectTemplate projectTemplate);
    }
}
