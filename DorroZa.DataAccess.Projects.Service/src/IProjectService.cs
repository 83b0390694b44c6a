namespace DorroZa.DataAccess.Projects.Service
{
    using System;
    using Models;

    /// <summary>
    /// Disposable because it holds resources of the projects it has opened; Close releases one
    /// project's share.
    /// </summary>
    public interface IProjectService : IDisposable
    {
        /// <summary>
        /// Creates a new project.
        /// </summary>
        /// <returns>IProject instance.</returns>
        IProject New();

        /// <summary>
        /// Saves a project to file.
        /// </summary>
        /// <param name="project">the instance to be stored.</param>
        /// <param name="fileName">the file name.</param>
        /// <param name="password">the password with which to encrypt the archive.</param>
        void Save(IProject project, string fileName, string password);

        /// <summary>
        /// Saves an extended project to the auxiliary data file.
        /// </summary>
        /// <param name="project">the instance to be stored.</param>
        void SaveAuxiliaryData(IProject project);

        /// <summary>
        /// Loads a project from file.
        /// </summary>
        /// <param name="fileName">the file name.</param>
        /// <returns>Instance of IProject.</returns>
        /// <param name="password">The password with which to decrypt the archive.</param>
        IProject Load(string fileName, string password = null);

        /// <summary>
        /// Closes a given project and releases all its resources.
        /// </summary>
        /// <param name="project">the project to be closed.</param>
        void Close(IProject project);
        
        /// <summary>
        /// Creates a new project object and refreshes one from non-volatile memory, e.g. to discard all changes.
        /// </summary>
        /// <returns>The refreshed project.</returns>
        IProject Refresh(IProject project);
    }
}
