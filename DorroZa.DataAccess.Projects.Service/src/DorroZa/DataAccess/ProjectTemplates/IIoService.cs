namespace DorroZa.DataAccess.ProjectTemplates
{
    using Dto;

    /// <summary>
    /// A service to do the effective storage and retrieval of project templates.
    /// </summary>
    public interface IIoService
    {
        /// <summary>
        /// Saves a template as password protected file.
        /// </summary>
        /// <param name="path">Path to the file to be written.</param>
        /// <param name="template">Project template to be stored.</param>
        /// <param name="password">Password used to protect the file.</param>
        void Save(string path, ProjectTemplate template, string password);

        /// <summary>
        /// Loads a template from a password protected file.
        /// </summary>
        /// <param name="path">Path to the file to be read.</param>
        /// <param name="password">Password to decode the file.</param>
        /// <returns>ProjectTemplate instance.</returns>
        ProjectTemplate Load(string path, string password);
    }
}
