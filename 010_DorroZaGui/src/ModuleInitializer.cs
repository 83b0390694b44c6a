namespace DorroZa.Gui
{
    /// <summary>
    /// One-time setup of the GUI module, called first thing by Entrypoint.Start so that it is done
    /// before the exception hook, the help dialog and the application. Calling it again does
    /// nothing.
    /// </summary>
    public static class ModuleInitializer
    {
        private static bool s_initialized;

        public static void Initialize()
        {
            if (s_initialized)
                return;
            s_initialized = true;
        }
    }
}
