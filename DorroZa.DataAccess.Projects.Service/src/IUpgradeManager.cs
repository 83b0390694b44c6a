namespace DorroZa.DataAccess.Projects.Service
{
    using System;
    using Models;

    /// <summary>
    /// Upgrader for project data.
    /// </summary>
    public interface IUpgradeManager
    {
        /// <summary>
        /// Performs an upgrade of the IProject object structure considering all necessary version changes.
        /// </summary>
        /// <param name="project">IProject instance.</param>
        /// <param name="workingDirectory">Current directory of upgraders.</param>
        /// <param name="currentVersion">Current version of project files.</param>
        void Upgrade(IProject project, string workingDirectory, Version currentVersion);
    }
}
