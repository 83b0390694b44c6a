namespace DorroZa.Gui
{
    /// <summary>
    /// One-time setup of the GUI module, called first thing by Entrypoint.Start so that it is done
    /// before the exception hook, the help dialog and the application. Nothing in the module needs
    /// setting up ahead of those at present.
    /// </summary>
    public static class ModuleInitializer
    {
        public static void Initialize()
        {
        }
    }
}
