namespace DorroZa.DataAccess.ProjectTemplates
{
    using Dto;

    /// <summary>
    /// Service which handles the password protection employed in project templates.
    /// </summary>
    public interface IPasswordProtectionService
    {
        /// <summary>
        /// Encrypts (protects) a project template using a given password.
        /// </summary>
        /// <param name="projectTemplate">Project template to protect.</param>
        /// <param name="password">Password used to protect.</param>
        /// <returns>EncryptedProjectTemplate instance.</returns>
        EncryptedProjectTemplate Encrypt(ProjectTemplate projectTemplate, string password);

        /// <summary>
        /// Decrypts (unprotects) a project template using a given password.
        /// </summary>
        /// <param name="encryptedProjectTemplate">Protected project template.</param>
        /// <param name="password">Password to unprotect the project template.</param>
        /// <returns>ProjectTemplate instance.</returns>
        /// <exception cref="Business.ServiceException">Thrown in case of an invalid decryption key.</exception>
        ProjectTemplate Decrypt(EncryptedProjectTemplate encryptedProjectTemplate, string password);
    }
}
