namespace DorroZa.DataAccess.Settings
{
    /// <summary>
    /// Service to save and load settings.
    /// </summary>
    public interface IAppSettingsService
    {
        /// <summary>
        /// Copies values from an IAppSettings instance to non-volatile memory.
        /// </summary>
        /// <param name="target">Value from which to copy the data.</param>
        void Save(IAppSettings target);

        /// <summary>
        /// Copies values from non-volatile memory to an IAppSettings instance. 
        /// </summary>
        /// <param name="target">Object to which the data should be loaded.</param>
        void Load(IAppSettings target);
    }
}
