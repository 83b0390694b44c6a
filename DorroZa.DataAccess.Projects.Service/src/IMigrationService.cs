namespace DorroZa.DataAccess.Projects.Service
{
    /// <summary>
    /// A service which handles the migration of project files from old locations to new (ProgramData folder).
    /// </summary>
    public interface IMigrationService
    {
        /// <summary>
        /// Migrates all project files from, e.g., the last version's installation directory to the ProgramData folder.
        /// </summary>
        void MigrateProjectFiles();
    }
}
