/*
 * Declares building a project template asynchronously from a project and a screenshot source,
 * checking whether a template can be made, and getting the project's errors as a string.
 */
using System.Threading;
using System.Threading.Tasks;
using DorroZa.Models;
using DorroZa.Models.ProjectTemplates;

namespace DorroZa.ApplicationServices.ProjectTemplates.Export
{
    public interface IService
    {
        Task<IProjectTemplate> MakeTemplateAsync(IProject project, ITopologyScreenShotSource screenShotSource, CancellationToken token);
        bool CanMakeTemplate(IProject project);
        string GetProjectErrors(IProject project);
    }
}
