namespace DorroZa.DataAccess.ProjectTemplates
{
    using Models.ProjectTemplates;

    /// <summary>
    /// Service that handles project templates.
    /// </summary>
    public interface IService
    {
        /// <summary>
        /// Saves a project template to password protected file.
        /// </summary>
        /// <param name="path">Full path to the file to be stored.</param>
        /// <param name="projectTemplate">Project template to be stored.</param>
        /// <param name="password">Password to protect project template with.</param>
        void Save(string path, IProjectTemplate projectTemplate, string password);

        /// <summary>
        /// Loads a project template from a file.
        /// </summary>
        /// <param name="path">Full path to the file to be loaded.</param>
        /// <param name="password">Password to unprotect project template with.</param>
        /// <returns>IProjectTemplate instance.</returns>
        IProjectTemplate Load(string path, string password);
    }
}
