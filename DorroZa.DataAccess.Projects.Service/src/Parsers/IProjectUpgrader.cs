namespace DorroZa.DataAccess.Projects.Service.Parsers
{
    using Models;

    /// <summary>
    /// Upgrader which performs an upgrade of the project file structure using XML or an upgrade of the project instance (converts project from old version to new version).
    /// </summary>
    public interface IProjectUpgrader
    {
        /// <summary>
        /// Performs an upgrade of the project instance.
        /// </summary>
        /// <param name="project">Project to be upgraded.</param>
        /// <param name="workingDirectory">Working directory of upgraders.</param>
        void Upgrade(IProject project, string workingDirectory);
    }
}
